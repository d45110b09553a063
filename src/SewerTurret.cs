/*
 * Runs a stationary enemy turret that notices players, turns toward the nearest living one and
 * fires one of three weapon kinds. Start launches coroutines for a random scan animation, a
 * half-second range check that fills playersInRange, and one shooting loop chosen by turretType.
 * Update moves status between Searching and Aggressive by raising and draining aggroValue, and it
 * picks primaryTarget, which the shooting loops and TargetVisible read. Much of the timing follows
 * the Animator's current state names. At zero health ReceiveDamage replaces the turret with a
 * pooled wreck.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SewerTurret : StaticDefence
{
	public enum TurretType
	{
		Machinegun,
		Railgun,
		Missile
	}

	/// <summary>
	/// Holds players within searchRange, refreshed every half second by UpdateTargeting; the empty
	/// trigger handlers leave it alone.
	/// </summary>
	private HashSet<PlayerController> playersInRange;

	/// <summary>
	/// Update sets this to the nearest living player in range and clears it when that player is
	/// found dead.
	/// </summary>
	private Transform primaryTarget;

	public TurretType turretType;

	public Animator animator;

	public Projectile projectilePrefab;

	public LaserTrace laserAmmoPrefab;

	public SoundEffect onDestroyedSound;

	public ParticleSystem onHitParticles;

	public float threatValue;

	public GameObject wreckPrefab;

	public int onDestroyedVfxID = 9;

	public float searchRange = 10f;

	/// <summary>
	/// Shots per second, used as a wait of 1 / fireRate; 10 gives 0.1 s between shots.
	/// </summary>
	public float fireRate = 10f;

	public int burstSize = 8;

	public float burstRate = 0.5f;

	public float turnSpeed = 10f;

	public float projectileSpeed = 10f;

	public float projectileRange = 10f;

	public float projectileDamage = 0.1f;

	public ParticleSystem[] shootParticles;

	public Transform[] projectileSpawners;

	public SoundEffect shootSound;

	private float aggroTime;

	private Vector3 searchRandomDirection;

	public bool enableHealthBar = true;

	public EnemyHealthBar healthBar;

	private int currentBurstCount;

	/// <summary>
	/// Indexes projectileSpawners, shootParticles and railgunSights, and flips between 0 and 1
	/// after each shot, so these arrays need two entries.
	/// </summary>
	private int attackSide;

	/// <summary>
	/// True while RailgunShootRoutine counts down; Update skips its status logic meanwhile, and
	/// Attack starts no second charge.
	/// </summary>
	private bool isRailgunCharging;

	public float railgunChargeTime = 3f;

	public RailgunSight[] railgunSights;

	/// <summary>
	/// This is the minimum dot product between the turret's forward direction and the direction to
	/// the target; 0.9 allows about 26 degrees off axis.
	/// </summary>
	public float railgunAimThreshold = 0.9f;

	public float railgunWeaponRadius = 0.1f;

	public bool allowRotationWhenCharging;

	public int ricochetLimit = 10;

	/// <summary>
	/// This buffer is allocated with 32 slots on the first railgun shot and then reused, so each
	/// cast reports at most 32 hits.
	/// </summary>
	private RaycastHit[] hitBuffer;

	private void Start()
	{
		playersInRange = new HashSet<PlayerController>();
		StartCoroutine("UpdateScan");
		StartCoroutine(UpdateTargeting());
		switch (turretType)
		{
		case TurretType.Machinegun:
			StartCoroutine(UpdateShooting());
			break;
		case TurretType.Missile:
			StartCoroutine(UpdateShooting_Missile());
			break;
		case TurretType.Railgun:
			StartCoroutine(UpdateShooting_Railgun());
			break;
		}
		// Start needs a SphereCollider on this object; its radius is matched to searchRange.
		GetComponent<SphereCollider>().radius = searchRange;
	}

	private void Update()
	{
		// Runs once the game is running: spacer is destroyed, so the check fails on later frames,
		// and the health bar takes the current health as its base.
		if (Singleton<Game>.Instance.gameState == Game.GameState.Running && (bool)spacer)
		{
			UnityEngine.Object.Destroy(spacer.gameObject);
			healthBar.baseHealth = health;
			healthBar.SetHealth(health);
			healthBar.gameObject.SetActive(false);
		}
		if (enableHealthBar)
		{
			// transform.rotation is world space, so the bar keeps one orientation while the turret
			// turns.
			healthBar.transform.rotation = Quaternion.Euler(90f, 90f, 0f);
		}
		if (isRailgunCharging)
		{
			return;
		}
		switch (status)
		{
		case StaticDefenceStatus.Searching:
			if (enableHealthBar)
			{
				healthBar.gameObject.SetActive(false);
			}
			// aggroValue rises by one per second while anyone is in range and is capped at
			// attackThreshold. With attackThreshold 2, two seconds of presence switch the turret
			// to Aggressive.
			if (playersInRange.Count > 0)
			{
				aggroValue = Mathf.Clamp(aggroValue + Time.deltaTime, 0f, attackThreshold);
				if (aggroValue >= attackThreshold)
				{
					aggroTime = 0f;
					status = StaticDefenceStatus.Aggressive;
					animator.CrossFade("StartAttack", 0.1f);
				}
			}
			else if (aggroTime >= minimumAggroTime)
			{
				// aggroTime grows only while Aggressive, so before the first attack a partial
				// aggroValue stays rather than decaying when minimumAggroTime is above zero.
				aggroValue = Mathf.Clamp(aggroValue - Time.deltaTime, 0f, aggroValue);
			}
			break;
		case StaticDefenceStatus.Aggressive:
		{
			if (enableHealthBar)
			{
				healthBar.gameObject.SetActive(true);
			}
			if ((bool)primaryTarget)
			{
				if (playersInRange.Count > 0)
				{
					// The turret turns about the vertical axis only, at turnSpeed degrees per
					// second. With no one in range it drifts toward searchRandomDirection at three
					// quarters of that speed.
					Vector3 forward = primaryTarget.transform.position - base.transform.position;
					forward.y = 0f;
					base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.LookRotation(forward, Vector3.up), Time.deltaTime * turnSpeed);
				}
				else
				{
					base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.LookRotation(searchRandomDirection, Vector3.up), Time.deltaTime * turnSpeed * 0.75f);
				}
			}
			aggroTime += Time.deltaTime;
			// Leaving Aggressive needs four things: no players in range, no missile burst pending,
			// at least minimumAggroTime spent aggressive, and aggroValue drained to zero at one
			// unit per second.
			if (playersInRange.Count <= 0 && currentBurstCount <= 0)
			{
				if (!(aggroTime >= minimumAggroTime))
				{
					break;
				}
				aggroValue = Mathf.Clamp(aggroValue - Time.deltaTime, 0f, aggroValue);
				if (!(aggroValue <= 0f))
				{
					break;
				}
				status = StaticDefenceStatus.Searching;
				switch (turretType)
				{
				case TurretType.Machinegun:
					animator.CrossFade("StopShooting", 0.1f);
					return;
				case TurretType.Missile:
					animator.CrossFade("EndAttack", 0.1f);
					return;
				}
			}
			else
			{
				// The nearest player with health above zero becomes the target, and a current
				// target found dead is cleared.
				float closestDistance = float.MaxValue;
				foreach (PlayerController item in playersInRange)
				{
					if (item.health > 0f)
					{
						float distance = Vector3.Distance(base.transform.position, item.transform.position);
						if (distance < closestDistance)
						{
							closestDistance = distance;
							primaryTarget = item.transform;
						}
					}
					else if (item.transform == primaryTarget)
					{
						primaryTarget = null;
					}
				}
			}
			break;
		}
		}
	}

	private IEnumerator UpdateScan()
	{
		while (true)
		{
			// Random.Range(0, 100) returns 0 to 99, so > 75 succeeds for 76 to 99, a 24% chance
			// per frame. A scan then blocks further scans for 5 to 15 s.
			if (status == StaticDefenceStatus.Searching && Random.Range(0, 100) > 75 && animator.GetCurrentAnimatorStateInfo(0).IsName("Disabled"))
			{
				animator.CrossFade("ScanStart", 0.1f);
				yield return new WaitForSeconds(Random.Range(5f, 15f));
			}
			yield return null;
		}
	}

	private IEnumerator UpdateTargeting()
	{
		while (true)
		{
			if (isRailgunCharging && !allowRotationWhenCharging)
			{
				yield return null;
			}
			// A living player closer than searchRange is added, and anyone else is removed.
			// Because the set is a HashSet, adding the same player on every pass keeps a single
			// entry.
			foreach (PlayerController player in Singleton<Game>.Instance.players)
			{
				if (player.health > 0f)
				{
					if (Vector3.Distance(player.transform.position, base.transform.position) < searchRange && status != 0)
					{
						playersInRange.Add(player);
					}
					else
					{
						playersInRange.Remove(player);
					}
				}
				else
				{
					playersInRange.Remove(player);
				}
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Machinegun loop: from AgressiveIdle with a clear line of sight it crossfades to ShootLoop,
	/// then fires every 1 / fireRate seconds while in that state. Without a target it idles and
	/// picks a new horizontal searchRandomDirection every 1 to 3 s.
	/// </summary>
	private IEnumerator UpdateShooting()
	{
		while (true)
		{
			if (playersInRange.Count > 0 && status != 0)
			{
				if ((bool)primaryTarget)
				{
					if (animator.GetCurrentAnimatorStateInfo(0).IsName("AgressiveIdle") && TargetVisible())
					{
						animator.CrossFade("ShootLoop", 0.15f);
					}
					if (animator.GetCurrentAnimatorStateInfo(0).IsName("ShootLoop"))
					{
						Attack();
						yield return new WaitForSeconds(1f / fireRate);
					}
				}
				else if (status == StaticDefenceStatus.Aggressive)
				{
					animator.CrossFade("AgressiveIdle", 0.5f);
					searchRandomDirection = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
					yield return new WaitForSeconds(Random.Range(1f, 3f));
				}
			}
			else if (status == StaticDefenceStatus.Aggressive)
			{
				animator.CrossFade("AgressiveIdle", 0.5f);
				searchRandomDirection = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
				yield return new WaitForSeconds(Random.Range(1f, 3f));
			}
			yield return null;
		}
	}

	/// <summary>
	/// Missile loop: arming sets currentBurstCount to burstSize and waits 1 / burstRate seconds.
	/// After that each missile needs AgressiveIdle and a clear line of sight, and is followed by a
	/// wait of 1 / fireRate. With the defaults, 8 missiles at 10 per second follow a 2 s wait.
	/// </summary>
	private IEnumerator UpdateShooting_Missile()
	{
		while (true)
		{
			if (currentBurstCount > 0)
			{
				if (animator.GetCurrentAnimatorStateInfo(0).IsName("AgressiveIdle") && TargetVisible() && currentBurstCount > 0)
				{
					Attack();
					animator.Play("ShootMissile");
					currentBurstCount--;
					yield return new WaitForSeconds(1f / fireRate);
				}
			}
			else if (playersInRange.Count > 0 && status != 0)
			{
				if ((bool)primaryTarget)
				{
					if (animator.GetCurrentAnimatorStateInfo(0).IsName("AgressiveIdle") && currentBurstCount <= 0)
					{
						currentBurstCount = burstSize;
						yield return new WaitForSeconds(1f / burstRate);
					}
				}
				else if (status == StaticDefenceStatus.Aggressive)
				{
					animator.CrossFade("AgressiveIdle", 0.5f);
					searchRandomDirection = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
					yield return new WaitForSeconds(Random.Range(1f, 3f));
				}
			}
			else if (status == StaticDefenceStatus.Aggressive)
			{
				animator.CrossFade("AgressiveIdle", 0.5f);
				searchRandomDirection = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
				yield return new WaitForSeconds(Random.Range(1f, 3f));
			}
			yield return null;
		}
	}

	/// <summary>
	/// When the target is visible and within railgunAimThreshold, the loop yields the whole
	/// RailgunShootRoutine, which nests it until the shot ends. Otherwise it waits a frame while
	/// Update turns the turret.
	/// </summary>
	private IEnumerator UpdateShooting_Railgun()
	{
		while (true)
		{
			if (isRailgunCharging)
			{
				yield return new WaitForSeconds(1f / fireRate);
			}
			if (playersInRange.Count > 0 && status != StaticDefenceStatus.Destroyed && status != 0)
			{
				if ((bool)primaryTarget)
				{
					if (animator.GetCurrentAnimatorStateInfo(0).IsName("AgressiveIdle") && TargetVisible())
					{
						if (Vector3.Dot(base.transform.forward, (primaryTarget.position - base.transform.position).normalized) > railgunAimThreshold)
						{
							yield return RailgunShootRoutine();
						}
						else
						{
							yield return null;
						}
					}
				}
				else if (status == StaticDefenceStatus.Aggressive)
				{
					animator.CrossFade("AgressiveIdle", 0.5f);
					searchRandomDirection = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
					yield return new WaitForSeconds(Random.Range(1f, 3f));
				}
			}
			else if (status == StaticDefenceStatus.Aggressive)
			{
				animator.CrossFade("AgressiveIdle", 0.5f);
				searchRandomDirection = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
				yield return new WaitForSeconds(Random.Range(1f, 3f));
			}
			yield return null;
		}
	}

	private float CalculateLifetime(float speed, float range)
	{
		return range / speed;
	}

	/// <summary>
	/// A horizontal ray from one unit above the turret spans the full 3D distance, measured before
	/// y is flattened. Only Gate and BuildingCollider hits block sight; players and other colliders
	/// never do.
	/// </summary>
	private bool TargetVisible()
	{
		if (null == primaryTarget)
		{
			return false;
		}
		Vector3 direction = primaryTarget.transform.position - base.transform.position;
		float magnitude = direction.magnitude;
		direction.y = 0f;
		direction.Normalize();
		Ray ray = new Ray(base.transform.position + Vector3.up, direction);
		int layerMask = 1 << LayerMask.NameToLayer("Gate") | 1 << LayerMask.NameToLayer("BuildingCollider");
		return !Physics.Raycast(ray, magnitude, layerMask);
	}

	/// <summary>
	/// Projectile turrets spawn from the current side, scale damage by difficultyMultiplier and
	/// speed by projectileSpeed, then switch sides. Without a projectilePrefab, a laser prefab
	/// starts a railgun charge instead.
	/// </summary>
	private void Attack()
	{
		if (status == 0)
		{
			return;
		}
		if ((bool)projectilePrefab)
		{
			Projectile projectile = Pool.Instantiate(projectilePrefab.gameObject).GetComponent<Projectile>();
			projectile.fwd = projectileSpawners[attackSide].forward;
			projectile.SetDirection(projectileSpawners[attackSide].forward);
			projectile.position = new Vector2(projectileSpawners[attackSide].position.x, projectileSpawners[attackSide].position.z);
			projectile.transform.position = projectileSpawners[attackSide].position;
			projectile.netId = Projectile.ENEMY_BULLET_ID;
			projectile.damage = projectileDamage * difficultyMultiplier;
			projectile.gameObject.SetActive(true);
			// lifeScale is the prefab lifetime divided by range/speed.
			projectile.lifeScale = projectile.lifetime / CalculateLifetime(projectile.baseSpeed * projectileSpeed, projectileRange);
			projectile.GetComponent<Rigidbody>().velocity = projectileSpawners[attackSide].forward * projectile.baseSpeed * projectileSpeed;
			projectile.SpawnReset();
			if ((bool)shootParticles[attackSide])
			{
				shootParticles[attackSide].Play();
			}
			AudioCore.Play(shootSound);
			attackSide = ((attackSide != 1) ? 1 : 0);
		}
		else if ((bool)laserAmmoPrefab && !isRailgunCharging)
		{
			StartCoroutine(RailgunShootRoutine());
		}
	}

	public override void ReceiveDamage(float damage)
	{
		if (!(health <= 0f) || status != StaticDefenceStatus.Destroyed)
		{
			// Damage is divided by difficultyMultiplier, so 2 damage at multiplier 2 removes 1
			// health, and health never goes below zero.
			float damageScale = 1f / difficultyMultiplier;
			health -= damage * damageScale;
			if ((bool)onHitParticles)
			{
				onHitParticles.Play();
			}
			health = Mathf.Max(0f, health);
			healthBar.SetHealth(health);
			// StopAllCoroutines ends every loop and any charge before the wreck takes this
			// turret's position and rotation.
			if (health <= 0f)
			{
				if ((bool)healthBar)
				{
					healthBar.gameObject.SetActive(false);
				}
				ProjectileHitVFXManager.instance.Get(onDestroyedVfxID, 1f, base.transform.position).gameObject.SetActive(true);
				if (onDestroyedSound != null)
				{
					AudioCore.Play(onDestroyedSound);
				}
				StopAllCoroutines();
				GameObject wreck = Pool.Instantiate(wreckPrefab);
				wreck.transform.position = base.transform.position;
				wreck.transform.rotation = base.transform.rotation;
				wreck.gameObject.SetActive(true);
				Object.Destroy(base.gameObject);
				status = StaticDefenceStatus.Destroyed;
			}
		}
	}

	/// <summary>
	/// The current side's sight closes from 45 toward 0 over railgunChargeTime; with 3 s it reads
	/// 22.5 after 1.5 s. The routine then fires, resets the sight, plays the side's animation,
	/// switches sides and cools down. Dying mid-charge stops it without firing, and a call made
	/// during a charge returns at once.
	/// </summary>
	private IEnumerator RailgunShootRoutine()
	{
		if (!isRailgunCharging)
		{
			isRailgunCharging = true;
			float t = railgunChargeTime;
			while (t > 0f)
			{
				railgunSights[attackSide].angle = 45f * Mathf.Clamp01(t / railgunChargeTime);
				t -= Time.deltaTime;
				if (health <= 0f)
				{
					railgunSights[attackSide].angle = 45f;
					status = StaticDefenceStatus.Destroyed;
					animator.CrossFade("Destroy", 0.1f);
					yield break;
				}
				yield return null;
			}
			ShootRailgun(projectileSpawners[attackSide]);
			if ((bool)shootParticles[attackSide])
			{
				shootParticles[attackSide].Play();
			}
			AudioCore.Play(shootSound);
			railgunSights[attackSide].angle = 45f;
			animator.Play((attackSide != 0) ? "ShootRight" : "ShootLeft");
			attackSide = ((attackSide != 1) ? 1 : 0);
			isRailgunCharging = false;
			yield return new WaitForSeconds(1f / fireRate);
		}
	}

	private void OnTriggerEnter(Collider c)
	{
	}

	private void OnTriggerExit(Collider c)
	{
	}

	/// <summary>
	/// The beam is traced as straight segments. Each segment is a sphere cast over the remaining
	/// range and ends at the nearest solid collider or Shield trigger that is not a character,
	/// destroyable or projectile. Characters, destroyables and projectiles closer than that end
	/// take damage. A Shield end bounces the beam.
	/// </summary>
	private void ShootRailgun(Transform root)
	{
		Vector3 origin = root.position;
		Vector3 direction = root.forward;
		float remainingRange = projectileRange;
		int layerMask = 4356;
		layerMask = ~layerMask;
		int ricochetCount = 0;
		while (true)
		{
			Ray ray = new Ray(origin, direction);
			int hitCount = 0;
			if (hitBuffer == null)
			{
				hitBuffer = new RaycastHit[32];
			}
			hitCount = Physics.SphereCastNonAlloc(ray, railgunWeaponRadius, hitBuffer, remainingRange, layerMask);
			Vector3 endPoint = origin + direction * remainingRange;
			float closestSqrDistance = (origin - endPoint).sqrMagnitude;
			Vector3 reflectNormal = Vector3.zero;
			bool hitShield = false;
			for (int i = 0; i < hitCount; i++)
			{
				EnemyController enemy = hitBuffer[i].collider.GetComponent<EnemyController>();
				PlayerController player = hitBuffer[i].collider.GetComponent<PlayerController>();
				iDestroyableObject destroyable = hitBuffer[i].collider.GetComponent<iDestroyableObject>();
				Projectile projectile = hitBuffer[i].collider.GetComponent<Projectile>();
				if ((hitBuffer[i].collider.isTrigger && hitBuffer[i].collider.tag != "Shield") || null != enemy || null != player || destroyable != null || null != projectile)
				{
					continue;
				}
				float sqrMagnitude = (hitBuffer[i].point - origin).sqrMagnitude;
				if (sqrMagnitude < closestSqrDistance)
				{
					closestSqrDistance = sqrMagnitude;
					// The end is pulled back by the weapon radius: a hit at 5 with radius 0.1 ends
					// the segment at 4.9, while closestSqrDistance keeps the full 5.
					endPoint = origin + direction * (Mathf.Sqrt(sqrMagnitude) - railgunWeaponRadius);
					hitShield = hitBuffer[i].collider.tag == "Shield";
					reflectNormal = hitBuffer[i].normal;
					if (hitBuffer[i].collider.tag == "Shield")
					{
						HitVFX(hitBuffer[i].point, hitBuffer[i].normal, 4);
					}
				}
			}
			List<Weapon.LaserHitInfo> hits = new List<Weapon.LaserHitInfo>();
			for (int j = 0; j < hitCount; j++)
			{
				// Only targets in front of the blocking hit count; with no blocker the limit is
				// the whole range squared, so every target found qualifies.
				if ((null != hitBuffer[j].collider.GetComponent<EnemyController>() || null != hitBuffer[j].collider.GetComponent<PlayerController>() || hitBuffer[j].collider.GetComponent<iDestroyableObject>() != null || null != hitBuffer[j].collider.GetComponent<Projectile>()) && (hitBuffer[j].point - origin).sqrMagnitude < closestSqrDistance)
				{
					hits.Add(new Weapon.LaserHitInfo(hitBuffer[j]));
				}
			}
			for (int k = 0; k < hits.Count; k++)
			{
				EnemyController hitEnemy = hits[k].gameObject.GetComponent<EnemyController>();
				if ((bool)hitEnemy)
				{
					hitEnemy.TakeDamage(projectileDamage, hits[k].normal);
					continue;
				}
				PlayerController hitPlayer = hits[k].gameObject.GetComponent<PlayerController>();
				if ((bool)hitPlayer)
				{
					HitVFX(hits[k].point, hits[k].normal, 4);
					hitPlayer.TakeDamage(projectileDamage, DamageSource.Enemy, "Railgun Turret", null);
					continue;
				}
				iDestroyableObject hitDestroyable = hits[k].gameObject.GetComponent<iDestroyableObject>();
				if (hitDestroyable != null)
				{
					HitVFX(hits[k].point, hits[k].normal, 4);
					hitDestroyable.TakeDamage(projectileDamage, null, hits[k].point, 0f);
					continue;
				}
				Projectile hitProjectile = hits[k].gameObject.GetComponent<Projectile>();
				if ((bool)hitProjectile)
				{
					hitProjectile.HitByWeapon();
					continue;
				}
				SewerTurretEnemy hitTurret = hits[k].gameObject.GetComponent<SewerTurretEnemy>();
				if ((bool)hitTurret)
				{
					hitTurret.TakeDamage(projectileDamage, hits[k].normal);
					HitVFX(hits[k].point, hits[k].normal, 4);
				}
				else
				{
					HitVFX(hits[k].point, hits[k].normal, 4);
				}
			}
			LaserTrace trace = Pool.Instantiate(laserAmmoPrefab.gameObject).GetComponent<LaserTrace>();
			trace.SetStart(origin);
			trace.SetEnd(endPoint);
			// The loop stops when a segment did not end on a Shield, when ricochetLimit bounces
			// are done (-1 means no cap), or when the range runs out. Range 10 with a shield at 4
			// leaves 6 for the bounce.
			if (!hitShield || (ricochetLimit != -1 && ricochetCount >= ricochetLimit))
			{
				break;
			}
			remainingRange -= Mathf.Sqrt(closestSqrDistance);
			if (!(remainingRange > 0f))
			{
				break;
			}
			origin = endPoint;
			direction = Vector3.Reflect(direction, reflectNormal);
			// Zeroing y keeps the bounce on the horizontal plane.
			direction.y = 0f;
			ricochetCount++;
		}
	}

	private void HitVFX(Vector3 point, Vector3 normal, int id)
	{
		if (id >= 0)
		{
			Component effect = ProjectileHitVFXManager.instance.Get(id);
			effect.transform.position = point;
			effect.transform.rotation = Quaternion.LookRotation(normal, Vector3.up);
			effect.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Returns false when any collider overlaps the sphere, except this turret's own colliders and
	/// those on the AIPathfindingWalkable layer.
	/// </summary>
	public bool TestSpacing(Vector3 position, float radius)
	{
		Collider[] ownColliders = GetComponentsInChildren<Collider>();
		Collider[] overlaps = Physics.OverlapSphere(position, radius);
		for (int i = 0; i < overlaps.Length; i++)
		{
			if (!ContainsCollider(overlaps[i], ownColliders) && overlaps[i].gameObject.layer != LayerMask.NameToLayer("AIPathfindingWalkable"))
			{
				return false;
			}
		}
		return true;
	}

	private static bool ContainsCollider(Collider a, Collider[] set)
	{
		for (int i = 0; i < set.Length; i++)
		{
			if (a == set[i])
			{
				return true;
			}
		}
		return false;
	}
}
