using System;
using UnityEngine;

/// <summary>
/// Values of one tier of an ability. What modifier, modifier2 and modifier3 mean depends on the
/// ability (see ActiveAbility.Activate).
/// </summary>
[Serializable]
public class AbilityTierInfo
{
	public float cooldown;

	public float duration;

	public float energyCost;

	public float range;

	public float modifier = 1f;

	public float modifier2;

	public float modifier3;

	/// <summary>
	/// Prefab spawned when the ability is used at this tier; prepooled when a level starts.
	/// </summary>
	public GameObject gameObject;

	public SoundEffect activationSound;
}
