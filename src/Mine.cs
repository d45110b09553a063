/*
 * A mine is thrown as a solid physics body, then plants itself when it comes near the ground and
 * explodes on contact or when its lifetime runs out. Before planting, its sphere collider is solid
 * and only enemy collisions set it off. After planting, the collider becomes a wider trigger and
 * both enemies and players set it off. A separate warning-light controller is detached and placed
 * at the mine while it is planted, then reattached when it explodes. OnEnable undoes all of this,
 * so a pooled instance starts fresh each time.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Mine : MonoBehaviour
{
	public bool ignoreEnemies;

	public float damage;

	public float lifetime;

	public float detectionRadius;

	public float damageRadius = 2f;

	[HideInInspector]
	public PlayerController player;

	public ParticleSystem explosionParticleSystem;

	public SoundEffect explosionSound;

	public ParticleSystem warningLight;

	public MineWarningLightController lightController;

	public float maxExplosionSoundDistance = 10f;

	private float timer;

	public SphereCollider sphereCollider;

	private float colliderRadius;

	private void Awake()
	{
		// Caches the inspector radius so OnEnable can restore it after Plant swaps in
		// detectionRadius.
		colliderRadius = sphereCollider.radius;
		warningLight.emissionRate = 1f;
	}

	private void OnEnable()
	{
		// Clearing player means an unowned mine counts as an enemy source unless the spawner
		// assigns player after enabling.
		timer = 0f;
		player = null;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		lightController.transform.parent = Singleton<Game>.Instance.otherObjects;
		lightController.transform.position = Vector3.zero;
		lightController.objectCount = 0;
		lightController.enabled = false;
		sphereCollider.isTrigger = false;
		sphereCollider.radius = colliderRadius;
		// Raising the center by the radius puts the bottom of the sphere at the object's origin.
		sphereCollider.center = new Vector3(0f, colliderRadius, 0f);
		sphereCollider.gameObject.layer = LayerMask.NameToLayer("Default");
		warningLight.Play();
	}

	private void Update()
	{
		timer += Time.deltaTime;
		// Zero or negative lifetime disables the timeout. With lifetime 10, the light speeds up
		// after 8 seconds and the mine explodes at 10.
		if (lifetime > 0f && timer > lifetime - 2f)
		{
			warningLight.emissionRate = 6f;
		}
		if (lifetime > 0f && timer >= lifetime)
		{
			Explode();
			warningLight.emissionRate = 1f;
		}
	}

	private void FixedUpdate()
	{
		// Runs on every physics step while the mine is at or below 0.1, so Plant repeats each step
		// once the mine is grounded.
		if (base.transform.position.y <= 0.1f)
		{
			Plant();
		}
	}

	public void Plant()
	{
		base.transform.position = new Vector3(base.transform.position.x, 0f, base.transform.position.z);
		explosionParticleSystem.transform.parent = base.transform;
		GetComponent<Rigidbody>().isKinematic = true;
		// From here the collider only detects objects through OnTriggerEnter, out to
		// detectionRadius, and no longer blocks anything.
		sphereCollider.isTrigger = true;
		sphereCollider.radius = detectionRadius;
		sphereCollider.center = Vector3.zero;
		sphereCollider.gameObject.layer = LayerMask.NameToLayer("Collectible");
		warningLight.emissionRate = 1f;
		if (null != player)
		{
			// Passing false turns collision between the mine and its owner's collider back on.
			Physics.IgnoreCollision(sphereCollider, player.GetComponent<Collider>(), false);
		}
		lightController.transform.parent = null;
		lightController.transform.position = base.transform.position;
		lightController.enabled = true;
	}

	private void Explode()
	{
		// Owner multipliers scale both radius and damage, so damageRadius 2 with a 1.5 multiplier
		// gives radius 3. Five or more hits trigger the achievement only when ignoreEnemies is
		// false.
		if (Explosion.CalculateExplosion(base.transform.position, damageRadius * ((!(player == null)) ? player.explosionRadiusMultiplier : 1f), damage * ((!(player == null)) ? player.explosionDamageMultiplier : 1f), (player != null) ? DamageSource.PlayerAbility : DamageSource.Enemy, "Minefield", player, 0.35f, Explosion.IgnoreOptions.None) >= 5 && !ignoreEnemies)
		{
			CoreUtil.Events.SendAchievementUnlocked("Its_a_trap", null);
		}
		Component explosionEffect = ProjectileHitVFXManager.instance.Get(10);
		explosionEffect.transform.position = base.transform.position;
		explosionEffect.transform.localScale = Vector3.one * damageRadius;
		explosionEffect.gameObject.SetActive(true);
		lightController.enabled = false;
		// Reattaching the light controller lets it go back to the pool together with the mine.
		lightController.transform.parent = base.transform;
		Pool.Destroy(base.gameObject, 0f);
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (null != collision.gameObject.GetComponent<EnemyController>() && !ignoreEnemies)
		{
			Explode();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Skips other triggers, such as detection volumes, so only solid colliders set off a
		// planted mine.
		if (other.isTrigger)
		{
			return;
		}
		// Players set the mine off even when ignoreEnemies is true.
		if ((null != other.GetComponent<EnemyController>() && !ignoreEnemies) || null != other.GetComponent<PlayerController>())
		{
			Explode();
		}
	}
}
