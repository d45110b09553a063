using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every ability, and the experience each level needs. The trees are made from the abilities'
/// tree names, in the order the trees first appear in abilities.
/// </summary>
public class AbilityDatabase : ScriptableObject
{
	public List<AbilityInfo> abilities = new List<AbilityInfo>();

	/// <summary>
	/// Experience needed to go up from level i; levels past the end use the last entry.
	/// </summary>
	public int[] targetExp;

	public static AbilityDatabase Instance {
		get {
			return Application.isPlaying && Singleton<Core>.Exists ? Singleton<Core>.Instance.abilityDatabase : null;
		}
	}

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public static AbilityInfo GetAbility(string id)
	{
		return Instance.abilities.Find(info => info.id == id);
	}

	public static AbilityInfo[] GetAbilities(string tree)
	{
		return Instance.abilities.FindAll(info => info.tree == tree).ToArray();
	}

	public AbilityTree[] GetAbilityTrees()
	{
		List<AbilityTree> trees = new List<AbilityTree>();
		foreach (AbilityInfo info in abilities) {
			AbilityTree tree = trees.Find(t => t.name == info.tree);
			if (tree == null) {
				tree = new AbilityTree { name = info.tree };
				trees.Add(tree);
			}
			while (tree.rows.Count <= info.row) {
				tree.rows.Add(new List<AbilityInfo>());
			}
			tree.rows[info.row].Add(info);
		}
		return trees.ToArray();
	}

	public int GetTargetExp(int level)
	{
		return targetExp[Mathf.Clamp(level, 0, targetExp.Length - 1)];
	}
}
