using UnityEngine;

/// <summary>
/// Drone of the ShootingDrone ability: circles its player for duration seconds and shoots
/// projectiles at the nearest enemy in range. Its shots carry the ability, so kills are credited
/// to it.
/// </summary>
public class ShooterDrone : MonoBehaviour
{
	/// <summary>
	/// Position around the player in degrees; advances while the drone circles.
	/// </summary>
	[HideInInspector]
	public float angle;

	[HideInInspector]
	public float duration;

	[HideInInspector]
	public float damage;

	[HideInInspector]
	public PlayerController playerController;

	[HideInInspector]
	public AbilityInfo info;

	public float distance = 1.5f;

	public float height = 1f;

	/// <summary>
	/// Degrees per second around the player.
	/// </summary>
	public float rotationSpeed = 45f;

	public float range = 10f;

	/// <summary>
	/// Shots per second.
	/// </summary>
	public float fireRate = 2f;

	public GameObject projectilePrefab;

	public SoundEffect fireSound;

	private float timer;

	private float fireTimer;

	private void OnEnable()
	{
		// Pooled instances are reused, so each spawn restarts from zero.
		timer = 0f;
		fireTimer = 0f;
	}

	private void Update()
	{
		if (!Game.isRunning)
		{
			return;
		}
		timer += Time.deltaTime;
		if (timer >= duration)
		{
			Pool.Destroy(gameObject);
			return;
		}
		angle += Time.deltaTime * rotationSpeed;
		transform.position = playerController.transform.position + Vector3.up * height + Quaternion.Euler(0f, angle, 0f) * Vector3.left * distance;

		fireTimer -= Time.deltaTime;
		if (fireTimer <= 0f)
		{
			EnemyController target = FindTarget();
			if (null != target)
			{
				Fire(target);
				fireTimer = 1f / fireRate;
			}
		}
	}

	private EnemyController FindTarget()
	{
		EnemyController target = null;
		float best = float.MaxValue;
		foreach (Collider collider in Physics.OverlapSphere(transform.position, range, WeaponDatabase.Instance.damageLayerMask))
		{
			EnemyController enemy = collider.GetComponent<EnemyController>();
			if (null == enemy || enemy.health <= 0f)
				continue;
			float sqrDistance = (enemy.transform.position - transform.position).sqrMagnitude;
			if (sqrDistance < best)
			{
				best = sqrDistance;
				target = enemy;
			}
		}
		return target;
	}

	private void Fire(EnemyController target)
	{
		Vector3 direction = target.transform.position - transform.position;
		direction.y = 0f;
		direction.Normalize();

		Projectile p = Pool.Instantiate(projectilePrefab).GetComponent<Projectile>();
		p.transform.position = transform.position;
		// Same convention as Weapon: the rotation is the negated heading on the XZ plane.
		p.rotation = -Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg;
		p.damage = damage;
		p.playerController = playerController;
		p.ability = info;
		p.GetComponent<Rigidbody>().velocity = direction * p.baseSpeed;
		p.SpawnReset();

		fireSound.Play(transform.position);
	}
}
