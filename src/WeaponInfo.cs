/*
 * Stores the serializable per-weapon settings that are edited in the inspector, some of which
 * WeaponDatabase overwrites from the spreadsheet. Damage has no field of its own: it is the value
 * of the first key of damageCurve. The projectile is read from the Projectile component on
 * projectilePrefab. CanRandomizeWith checks a pairing with another weapon's id, and Clone makes
 * per-instance copies.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponInfo : ItemInfo
{
	public string description;
	public int priority;
	public GameObject leftArmPrefab;
	public GameObject rightArmPrefab;

	public Weapon.WeaponType weaponType;
	public Weapon.Effect effect;

	public bool reloadEmptyClip = true;
	public float reloadTime;
	public float prereloadTime;
	public float postreloadTime;

	public float fireRate = 3;
	public float firingAnimationSpeed = 1;
	public float reloadAnimationSpeed = 1;
	public float fireRateChangeRate;
	public float maxFireRateChange;
	public float fireRateCooldownRate;
	public float barrelSpin;
	public bool effectInheritPosition = true;
	public bool hideLaserWhenFiring;

	public bool preventFiringWhenAnimationIsPlaying;
	public Weapon.FireType fireType = Weapon.FireType.Auto;
	public Weapon.AttackType attackType = Weapon.AttackType.Projectile;

	public int fleshHitEffectID = -1;
	public int metalHitEffectID = -1;
	public int wallHitEffectID = -1;
	public int shieldHitEffectID = -1;

	public AnimationCurve damageCurve;
	public Weapon.DamageChangeType damageChangeType;
	public float maxCharge;
	public float chargeCooldownRate;
	public float movementSpeedPenalty;
	public float turningSpeedPenalty;
	public bool fireWhenChargeIsFull;
	public bool fireWhenTriggerIsReleased;
	public bool displayChargeOnAmmoRing;
	public bool displayChargeOnSight;
	public bool pierceWhenFullyCharged;
	public int pierceLimit;
	public int burstSize;
	public bool playEffectsOnlyInFirstBurst;
	public int ammoFired = 1;
	public float ammoInterval;

	public int ricochetLimit = -1;
	public Weapon.SpreadType spreadType;
	public float spread;
	public float spreadChangeRate;
	public float maxSpreadChange;

	public Weapon.ClipType clipType;
	public int clipSize;
	public float cooldownRate;

	public SoundEffect fireSound;
	public SoundEffect fireLoopSound;
	public SoundEffect fireEndSound;
	public SoundEffect reloadSound;
	public SoundEffect reloadEndSound;

	public GameObject projectilePrefab;
	public GameObject firingEffectPrefab;
	public GameObject chargeEffectPrefab;

	public LaserSight laserSightPrefab;
	public float laserMaxAngle;

	public float weaponLifetime;
	public float weaponRadius;
	public float range;
	public float aoERadius;
	public float aoEDamage;
	public float aoEInterval;
	public float knockback;

	public string attackAnimation;
	public float[] attackKeyframes;
	public float enemySlowEffectDuration;
	public float enemySlowEffectModifier;

	/// <summary>
	/// CanRandomizeWith tests ids against this string as substrings, so one string can list several
	/// ids.
	/// </summary>
	public string cantRandomizeWith;
	public bool canRandomize = true;

	public float energy;
	public float energyRechargeRate;

	public float ammoRingGap;
	public float ammoRingAmmoSegmentSize;

	/// <summary>
	/// Both accessors create the curve and a key on demand, so reading damage on an empty curve
	/// adds key (0,1) and returns 1. Setting damage replaces only key 0: keys (0,10) and (1,5)
	/// become (0,25) and (1,5) after damage = 25.
	/// </summary>
	public float damage
	{
		get 
		{
			if(null == damageCurve)
			{
				damageCurve = new AnimationCurve();
			}

			if(damageCurve.keys.Length == 0)
			{
				damageCurve.AddKey(new Keyframe(0,1));
			}

			return damageCurve.keys[0].value;
		}
		set 
		{
			if(null == damageCurve)
			{
				damageCurve = new AnimationCurve();
			}

			if(damageCurve.keys.Length == 0)
			{
				damageCurve.AddKey(new Keyframe(0, value));
			}
			else
			{
				damageCurve.MoveKey(0, new Keyframe(0, value));
			}
		}
	}

	public Vector3 positionOffset;

	public Projectile projectile
	{ 
		get
		{
			// Returns null when there is no prefab or the prefab has no Projectile. The component
			// returned is the one on the referenced prefab object itself.
			return null != projectilePrefab ? projectilePrefab.GetComponent<Projectile>() : null;
		}
	}

	public bool CanRandomizeWith(string id)
	{
		// A null or empty list allows any id. Otherwise, finding id anywhere inside the string
		// blocks the pair.
		return string.IsNullOrEmpty(cantRandomizeWith) || !cantRandomizeWith.Contains(id);
	}

	public WeaponInfo Clone()
	{
		// MemberwiseClone is shallow, so the copy shares damageCurve, the prefabs and
		// attackKeyframes with the original. Setting damage on a clone therefore also changes the
		// original's curve.
		return MemberwiseClone() as WeaponInfo;
	}
}
