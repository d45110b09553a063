using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Cryo weapon's shot: one spray cone from the muzzle. On its first frame it damages every
/// enemy, player and destroyable inside the cone once and chills enemies and players (Frozen,
/// WeaponInfo.enemySlowEffectDuration/Modifier); it returns to the pool after lifetime.
/// </summary>
public class ConeProjectile : Poolable
{
	/// <summary>
	/// Y rotation in degrees, as Weapon gives it (-aim angle); the cone runs along
	/// transform.right.
	/// </summary>
	[HideInInspector]
	public float angle;

	[HideInInspector]
	public float damage;

	[HideInInspector]
	public WeaponInfo weaponInfo;

	[HideInInspector]
	public PlayerController playerController;

	/// <summary>
	/// Length of the cone.
	/// </summary>
	[HideInInspector]
	public float range;

	/// <summary>
	/// Half width of the cone at the muzzle.
	/// </summary>
	[HideInInspector]
	public float radiusSize;

	/// <summary>
	/// Full opening angle in degrees, like a weapon's spread.
	/// </summary>
	[HideInInspector]
	public float coneSize;

	/// <summary>
	/// Seconds the spray stays visible.
	/// </summary>
	public float lifetime = 0.5f;

	private float timer;

	private bool hasHit;

	private List<GameObject> hitObjects = new List<GameObject>();

	private void OnEnable()
	{
		timer = 0f;
		hasHit = false;
	}

	private void Update()
	{
		// Weapon sets the fields after the pool has enabled the object, so the hit waits for the
		// first frame.
		if (!hasHit)
		{
			hasHit = true;
			transform.rotation = Quaternion.Euler(0f, angle, 0f);
			Hit();
		}
		timer += Time.deltaTime;
		if (timer >= lifetime)
		{
			Pool.Destroy(gameObject);
		}
	}

	private bool IsInside(Vector3 point)
	{
		Vector3 direction = transform.right;
		direction.y = 0f;
		direction.Normalize();
		Vector3 delta = point - transform.position;
		delta.y = 0f;
		float along = Vector3.Dot(delta, direction);
		if (along < 0f || along > range)
			return false;
		float across = (delta - direction * along).magnitude;
		return across <= radiusSize + along * Mathf.Tan(coneSize * 0.5f * Mathf.Deg2Rad);
	}

	private void Hit()
	{
		hitObjects.Clear();
		int kills = 0;
		DamageSource source = null != playerController ? DamageSource.PlayerWeapon : DamageSource.Enemy;
		string sourceId = weaponInfo.id;
		StatusEffect.Effect effect = StatusEffect.Effect.Frozen;

		Collider[] colliders = Physics.OverlapSphere(transform.position, range + radiusSize, WeaponDatabase.Instance.damageLayerMask, QueryTriggerInteraction.Collide);
		foreach (Collider collider in colliders)
		{
			GameObject obj = collider.gameObject;
			if (hitObjects.Contains(obj) || !IsInside(collider.transform.position))
				continue;

			EnemyController enemy = obj.GetComponent<EnemyController>();
			PlayerController player = obj.GetComponent<PlayerController>();
			iDestroyableObject destroyable = obj.GetComponent<iDestroyableObject>();

			if (null != enemy)
			{
				hitObjects.Add(obj);
				Projectile.DamageDealt damageDealt = enemy.TakeDamage(damage, transform.right, playerController);
				enemy.statusEffects.ApplyEffect(StatusEffect.Create(effect, weaponInfo.enemySlowEffectDuration, weaponInfo.enemySlowEffectModifier));
				if (damageDealt.dead && null != playerController)
				{
					playerController.OnEnemyKilledEvent(enemy, source, sourceId, ++kills);
				}
			}
			else if (null != player)
			{
				// The shooter stands at the muzzle and is never hit by his own spray.
				if (player == playerController || collider.tag == "Shield")
					continue;
				hitObjects.Add(obj);
				player.TakeDamage(damage, source, sourceId, playerController);
				player.statusEffects.ApplyEffect(StatusEffect.Create(effect, weaponInfo.enemySlowEffectDuration, weaponInfo.enemySlowEffectModifier));
			}
			else if (null != destroyable)
			{
				hitObjects.Add(obj);
				destroyable.TakeDamage(damage, playerController, collider.ClosestPointOnBounds(transform.position));
			}
		}
	}
}
