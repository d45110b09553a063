/*
 * Holds one player's combat counters as int and float fields: damage, parts lost, deaths and
 * kills, their self and friendly variants, healing, and damage to generators and vote pillars. Add
 * merges another record into this one by reflection, so it relies on every field being an int or a
 * float.
 */
using System;
using System.Reflection;
using UnityEngine;

[Serializable]
public class PlayerStats
{
	public float	damageTaken;
	public int		partsLost;
	public int		deaths;
	[SaveField("fDamage")]
	public float	friendlyDamage;
	[SaveField("fPartsLost")]
	public int		friendlyPartsLost;
	[SaveField("fKills")]
	public int		friendlyKills;
	[SaveField("sDamage")]
	public float	selfDamage;
	[SaveField("sPartsLost")]
	public int		selfPartsLost;
	public int		suicides;
	[SaveField("damageF")]
	public float	damageFriendly;
	[SaveField("partsLostF")]
	public int		partsLostFriendly;
	[SaveField("deathsF")]
	public int		deathsFriendly;

	[SaveField("healed")]
	public float	healedDamage;
	[SaveField("fHealed")]
	public float	friendlyHealed;
	public int		kills;
	public int		carsDestroyed;
	public float	generatorDamage;
	public int		generatorsDestroyed;
	public float	votePillarDamage;

	/// <summary>
	/// Sums each field of other into this one, leaving other unchanged. A field of any other type
	/// is left as it is and a log line is written.
	/// </summary>
	public void Add(PlayerStats other)
	{
		foreach(FieldInfo field in CoreUtil.Reflection.GetFields(GetType()))
		{
			if(field.FieldType == typeof(int))
				field.SetValue(this, (int)field.GetValue(this) + (int)field.GetValue(other));
			else if(field.FieldType == typeof(float))
				field.SetValue(this, (float)field.GetValue(this) + (float)field.GetValue(other));
			else
				Debug.Log("Unknown type " + field.FieldType);
		}
	}
}
