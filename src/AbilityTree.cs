using System.Collections.Generic;

/// <summary>
/// The abilities of one tree by row, row 0 at the top; built by AbilityDatabase.GetAbilityTrees.
/// </summary>
public class AbilityTree
{
	public string name;

	public List<List<AbilityInfo>> rows = new();

	/// <summary>
	/// Row 0 is always open; each further row opens once the player owns an ability in the row
	/// above it.
	/// </summary>
	public int GetMaxAvailableRow(PlayerInfo player)
	{
		int maxRow = 0;
		for (int i = 0; i < rows.Count - 1; i++) {
			foreach (AbilityInfo info in rows[i]) {
				if (player.GetAbility(info.id) != null) {
					maxRow = i + 1;
					break;
				}
			}
		}
		return maxRow;
	}
}
