using System;
using UnityEngine;

/// <summary>
/// One ability of the AbilityDatabase. tree and row place it in its AbilityTree; tiers holds one
/// entry per upgrade level, so a tier is an index into tiers.
/// </summary>
[Serializable]
public class AbilityInfo
{
	public string id;

	public string displayName;

	/// <summary>
	/// May hold {cooldown}, {duration}, {energyCost}, {range}, {modifier}, {modifier2} and
	/// {modifier3}, which GetParsedDescription fills from a tier.
	/// </summary>
	public string description;

	public Sprite icon;

	public AbilityType type;

	public string tree;

	public int row;

	/// <summary>
	/// When set, the cooldown only counts down once the ability's active time is over.
	/// </summary>
	public bool startCooldownAfterAbility;

	public AbilityTierInfo[] tiers;

	public bool isPassive { get { return type == AbilityType.Passive; } }

	public bool isActive { get { return type == AbilityType.Active; } }

	public int ClampTier(int tier)
	{
		return Mathf.Clamp(tier, 0, tiers.Length - 1);
	}

	/// <summary>
	/// True at the last tier, when no more upgrades are left.
	/// </summary>
	public bool IsFull(int tier)
	{
		return tier >= tiers.Length - 1;
	}

	public GameObject GetGameObject(int tier)
	{
		return tiers[ClampTier(tier)].gameObject;
	}

	public SoundEffect GetActivationSound(int tier)
	{
		return tiers[ClampTier(tier)].activationSound;
	}

	public string GetParsedDescription(int tier)
	{
		AbilityTierInfo tierInfo = tiers[ClampTier(tier)];
		return description
			.Replace("{cooldown}", tierInfo.cooldown.ToString())
			.Replace("{duration}", tierInfo.duration.ToString())
			.Replace("{energyCost}", tierInfo.energyCost.ToString())
			.Replace("{range}", tierInfo.range.ToString())
			.Replace("{modifier}", tierInfo.modifier.ToString())
			.Replace("{modifier2}", tierInfo.modifier2.ToString())
			.Replace("{modifier3}", tierInfo.modifier3.ToString());
	}
}
