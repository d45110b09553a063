/*
 * Forwards damage from this EnemyController to its SewerTurret, reporting it capped at the
 * turret's health: 5 against 3 health reports 3.
 */
using UnityEngine;

public class SewerTurretEnemy : EnemyController
{
	public SewerTurret turret;

	public override Projectile.DamageDealt TakeDamage(float damage, Vector3 hitDir, PlayerController damagedByPlayer = null, float fireProbability = -0.01f)
	{
		Projectile.DamageDealt result = default(Projectile.DamageDealt);
		result.damage = damage - Mathf.Max(0f, damage - turret.health);
		if (turret.health > 0f)
		{
			turret.ReceiveDamage(damage);
			result.dead = turret.health <= 0f;
		}
		return result;
	}
}
