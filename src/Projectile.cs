/*
 * Moves a pooled projectile each physics step and resolves what it hits. It can bounce off
 * shields, immortal players and, with reflectOnCollision, plain geometry; otherwise it sticks,
 * explodes, or damages enemies, players and destroyable objects. OnEnable clears per-shot state,
 * so info, playerController, multipliers and pair links have to be assigned after the object is
 * enabled. Update ages the shot, runs the eBola beam between paired shots and the area pulse, and
 * culls expired or far-off shots; FixedUpdate casts ahead along the velocity and branches on the
 * shared hitObj result. Every removal goes through DestroyObject, which unlinks Hellwhip chain
 * links, triggers the splash explosion and hands the object to Pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour 
{
    /// <summary>
    /// Cleared in OnEnable; while null, effect reads as None and the area pulse in Update is
    /// skipped.
    /// </summary>
    [System.NonSerialized]
    public WeaponInfo info;

    [System.NonSerialized]
    [HideInInspector]
    public Weapon weapon;

    /// <summary>
    /// Speed used by SetDirection, by the speedOverTime scaling and by both halves of a split.
    /// </summary>
    public float baseSpeed;
    /// <summary>
    /// Vertical speed added only to the velocities of the two shots produced by a split.
    /// </summary>
    public float upVelocity;

    /// <summary>
    /// Seconds of lifeScale-scaled time before Update expires the shot; a value of 0 or less turns
    /// expiry off.
    /// </summary>
    public float baseLifetime;
    /// <summary>
    /// Fraction of dealt damage healed back to the owner through a negative TakeDamage, e.g. 0.2
    /// with 50 dealt heals 10.
    /// </summary>
    public float baseLifeSteal;

    /// <summary>
    /// Bounce off any cast hit that is not a player, an enemy or a destroyable object.
    /// </summary>
    public bool reflectOnCollision;

	/// <summary>
	/// Sphere-cast radius for Raycast; 0 or less uses the difficulty's projectile thickness
	/// instead.
	/// </summary>
	public float projectileRadius;

    public PlayerController playerController;

    /// <summary>
    /// Instantiated once in Start, which runs once per object and not on each reuse from the pool.
    /// </summary>
    public HellwhipChainColor hellwhipChainColorPrefab;
    public ParticleSystem hellwhipChainParticleSystem;

    private HellwhipChainColor hellwhipChainColor;

    public AbilityInfo ability;

    /// <summary>
    /// Multiplies the growth of timer; DestroyObject sets it to 100 on the previous Hellwhip link
    /// so that link expires in a hundredth of its lifetime.
    /// </summary>
    public float lifeScale = 1f;

    /// <summary>
    /// Selects the cast-ahead hit handling in FixedUpdate; when false, raycastCollisionCheck only
    /// pulls the body back from walls.
    /// </summary>
    public bool useRaycast = true;

    /// <summary>
    /// Added to damage after a kill or an inactive player hit when destroyOnHit is false, so a
    /// piercing shot can grow or weaken.
    /// </summary>
    public float damageChangeOnHit;

    public bool pointToMovementDirection = true;

    public bool destroyOnHit = true;
    public bool damageOnHit = true;
    /// <summary>
    /// Takes effect only on an enemy kill while destroyOnHit is false.
    /// </summary>
    public bool splitOnHit;
    public float splitAngle = 45f;
    /// <summary>
    /// Factor applied to both halves of a split: 20 damage with 0.5 leaves this shot and the new
    /// one at 10 each.
    /// </summary>
    public float splitDamage = 0.5f;

    public bool stickOnHit;

    /// <summary>
    /// Target followed in LateUpdate after stickOnHit; the three fields below hold the offset
    /// recorded at the moment of the hit.
    /// </summary>
    private Transform stickToTransform;
    private Vector3 fixedPosition;
    private Quaternion fixedRotation;
    private float fixedStartAngle;

    /// <summary>
    /// Players whose bodies or child colliders reflected this shot; each is credited with its kills
    /// in OnEnemyKilled.
    /// </summary>
    private List<PlayerController> ricochetedByPlayers = new List<PlayerController>();

    public float damageMultiplier = 1f;

    /// <summary>
    /// Both curves are sampled at lifeState and added as a fraction of the base value.
    /// </summary>
    public bool useDamageOverTime;
    public bool useSpeedOverTime;
    public AnimationCurve damageOverTime;
    public AnimationCurve speedOverTime;

    private int enemyKills;
    private int numOfRicochets;

    /// <summary>
    /// netId marking enemy shots: they skip enemy damage, use the enemy thickness and escape the
    /// camera-distance culling. A ricochet resets netId to 0, so a reflected enemy shot can then
    /// hurt enemies.
    /// </summary>
    public const short ENEMY_BULLET_ID = -128;
    public short netId;

    public float damage;
    /// <summary>
    /// Minimum seconds between two eBola beam hits on the same target, enforced by CanDamage.
    /// </summary>
    public float damageInterval;

    /// <summary>
    /// Separate timestamp lists so beam hits and area-pulse ticks have independent cooldowns per
    /// target.
    /// </summary>
    private List<DamageInstance> damageInstances = new List<DamageInstance>();
    private List<DamageInstance> aoEDamageInstances = new List<DamageInstance>();

    public float splashRadiusMultiplier = 1f;

    /// <summary>
    /// Checked only in OnCollisionEnter, i.e. physical contacts rather than the cast in
    /// FixedUpdate.
    /// </summary>
    public bool explodeOnCollision;
    public bool explodeOnHit;

    /// <summary>
    /// When positive, explode-on-hit arms explosionTimer instead of removing the shot at once.
    /// </summary>
    public float explosionDelay;
    float explosionTimer;

    /// <summary>
    /// Any positive value, times splashRadiusMultiplier, makes every DestroyObject call explode,
    /// expiry included.
    /// </summary>
    public float splashRadius;

    public Explosion.IgnoreOptions explotionIgnoreOptions;

    public float trajectoryRandomization;
    /// <summary>
    /// Scales the random drift from trajectoryRandomization and also the jitter of the eBola arc.
    /// </summary>
    public float inaccuracy = 0.1f;

    public AudioClip hitSound;

    /// <summary>
    /// For eBola, the partner shot the beam is drawn to. For Hellwhip, the neighbouring link whose
    /// velocity this one copies; DestroyObject clears pair.prev, so this shot is that link's prev.
    /// </summary>
    public Projectile pair;
    LineRenderer line;
    /// <summary>
    /// Each eBola arc segment gets a random length between arcLength and arcLength * arcVariation.
    /// </summary>
    public float arcLength = 0.5f, arcVariation = 2f;

    /// <summary>
    /// Marks the Hellwhip head link; LateUpdate walks the prev links from it.
    /// </summary>
    public bool latest;
    public Projectile prev;
    /// <summary>
    /// Scratch vector for the eBola arc vertices.
    /// </summary>
    public Vector3 fwd;

    public ProjectileTrail projectileTrail;
    public ParticleSystem explosiveLifetimeLight;

    /// <summary>
    /// Yaw that turns the local +x axis onto the horizontal velocity; velocity (0,0,1) gives
    /// atan2(-1,0) = -90.
    /// </summary>
    public float velAngle { get { return Mathf.Atan2(-GetComponent<Rigidbody>().velocity.z, GetComponent<Rigidbody>().velocity.x) * Mathf.Rad2Deg; } }
    /// <summary>
    /// The setter places the shot at height 0.
    /// </summary>
    public Vector2 position { get { return new Vector2(transform.position.x, transform.position.z); } set { transform.position = new Vector3(value.x, 0, value.y); } }
    public float rotation { get { return transform.rotation.eulerAngles.y; } set { transform.rotation = Quaternion.Euler(0, value, 0); } }

    public Weapon.Effect effect { get { return info == null ? Weapon.Effect.None : info.effect; } }
    /// <summary>
    /// With damage 10, curve value 0.5 and damageMultiplier 2: (10 + 0.5 * 10) * 2 = 30.
    /// </summary>
    public float currentDamage { get { return (useDamageOverTime ? damage + damageOverTime.Evaluate(lifeState) * damage : damage) * damageMultiplier; } }
    public float lifetime { get { return baseLifetime; } }
    /// <summary>
    /// Fraction of the lifetime used, clamped to 0..1, that feeds both over-time curves.
    /// </summary>
    public float lifeState { get { return Mathf.Clamp01(timer / lifetime); } }
    /// <summary>
    /// A trigger collider that Raycast still reports as a hit, although other non-shield triggers
    /// are skipped.
    /// </summary>
    public Collider ignoreShield;

    /// <summary>
    /// Adds one more layer to the mask that Raycast excludes.
    /// </summary>
    public bool ignoreGates = false;
    Collider ignoreCollider = null;
    /// <summary>
    /// Seconds until ignoreCollider is cleared; 0 means it stays ignored until a ricochet or the
    /// next OnEnable.
    /// </summary>
    float enableIgnoredColliderTimer = 0f;

    public float currentSplashRadius { get { return splashRadius * splashRadiusMultiplier; } }

    /// <summary>
    /// Effect spawned by OnExplode, only when greater than zero.
    /// </summary>
    public int OnDestroyVfxID = -1;

    [Tooltip("Hit VFX to use when hitting humans or other meatbags. -1 for none")]
    public int fleshHitEffectID = -1;
    [Tooltip("Hit VFX to use when hitting metal character such as other players and robot enemies. -1 for none")]
    public int metalHitEffectID = -1;
    [Tooltip("Hit VFX to use when hitting walls. -1 for none")]
    public int wallHitEffectID = -1;
    [Tooltip("Hit VFX yo use when hitting shields. -1 for none")]
    public int shieldHitEffectID = -1;

    float timer = 0;
    /// <summary>
    /// ignoreSelfDamage protects the owner from beam and pulse damage during the first 0.5 s of
    /// scaled time.
    /// </summary>
    bool ricocheted = false, ignoreSelfDamage = true, disableLifeTimer = false;

    /// <summary>
    /// Used only when useRaycast is false.
    /// </summary>
    public bool raycastCollisionCheck = false;
    /// <summary>
    /// Fraction of the smallest extent left as a gap when raycastCollisionCheck pulls the body
    /// back.
    /// </summary>
    public float skinWidth = 0.1f;
    float minimumExtent;
    float partialExtent;
    float sqrMinimumExtent;

    Rigidbody body_;
    /// <summary>
    /// Looks up the Rigidbody on first use and caches it.
    /// </summary>
    Rigidbody body { get { return body_ ?? (body_ = GetComponent<Rigidbody>()); } }
    /// <summary>
    /// Body position at the end of the last FixedUpdate, the start of the tunneling check ray.
    /// </summary>
    Vector3 prevPosition;

    void Start ()
	{
		// Moves shorter than the smallest half extent cannot skip past a collider. For extents
		// (0.2, 0.1, 0.3) with skinWidth 0.1: minimumExtent 0.1, partialExtent 0.09, threshold
		// 0.01.
		if (raycastCollisionCheck)
		{
			Collider collider = GetComponent<Collider>();
			minimumExtent = Mathf.Min(Mathf.Min(collider.bounds.extents.x, collider.bounds.extents.y), collider.bounds.extents.z);
			partialExtent = minimumExtent * (1.0f - skinWidth);
			sqrMinimumExtent = minimumExtent * minimumExtent;
		}

        if(hellwhipChainColorPrefab)
        {
            hellwhipChainColor = Instantiate(hellwhipChainColorPrefab);
            hellwhipChainColor.mainParticles = hellwhipChainParticleSystem;
            hellwhipChainColor.projectile = this;
        }
    }
    
    /// <summary>
    /// Pooled instances are re-enabled for every shot, so per-shot state is cleared here; damage,
    /// the behaviour flags and the curves are left as they are.
    /// </summary>
    void OnEnable ()
    {
        netId = 0;
        info = null;
        weapon = null;
        playerController = null;

        damageInstances.Clear();
        aoEDamageInstances.Clear();

        pair = null;
        line = null;

        ability = null;

        latest = false;
        prev = null;

        ignoreShield = null;

        timer = 0;
        ricocheted = false;
        ignoreSelfDamage = true;

        damageMultiplier = 1;
        splashRadiusMultiplier = 1;

        lifeScale = 1;

        enemyKills = 0;
        numOfRicochets = 0;

        ricochetedByPlayers.Clear();

        stickToTransform = null;

        explosionTimer = 0;
        disableLifeTimer = false;

        // Restarts the light at a low rate; Update then eases it upward.
        if (explosiveLifetimeLight)
        {
            explosiveLifetimeLight.emissionRate = 2f;
            explosiveLifetimeLight.Play();
        }

        if (ignoreCollider)
        {
            ignoreCollider = null;
        }

        enableIgnoredColliderTimer = 0;
    }

    /// <summary>
    /// Call after the shot is positioned; it resets prevPosition so the first tunneling check does
    /// not measure from the pooled object's old spot.
    /// </summary>
    public void SpawnReset()
    {
        if(projectileTrail != null)
        {
            projectileTrail.OnProjectileSpawn();
        }

        prevPosition = body.position;

        // Only the shot that has pair set when this runs draws the beam, and it switches off the
        // partner's renderer so each pair shows one line. effect reads info, so info must already
        // be assigned.
        if (effect == Weapon.Effect.eBola && pair != null)
        {
            line = gameObject.GetComponent<LineRenderer>();
            line.enabled = true;
            pair.GetComponent<LineRenderer>().enabled = false;
            line.SetVertexCount(2);
            line.useWorldSpace = true;
            line.SetPosition(0, transform.position);
            line.SetPosition(1, pair.transform.position);
        }
    }

    public void IgnoreCollider(Collider col, float time = 0f)
    {
        ignoreCollider = col;
        enableIgnoredColliderTimer = time;
    }

    /// <summary>
    /// The velocity equals baseSpeed only if normal has unit length.
    /// </summary>
    public void SetDirection (Vector3 normal)
    {
        body.velocity = normal * baseSpeed;

        if (pointToMovementDirection)
        {
            rotation = velAngle;
        }
    }

    private void Update ()
    {
        if (pointToMovementDirection)
        {
            // A stopped or stuck shot keeps its last facing instead of snapping to the yaw of a
            // zero vector.
            if (body.velocity.sqrMagnitude > 0f)
            {
                rotation = velAngle;
            }
        }

        // The timer runs lifeScale times faster than real time.
        timer += Time.deltaTime * lifeScale;

        if(enableIgnoredColliderTimer > 0)
        {
            enableIgnoredColliderTimer -= Time.deltaTime;
            if(enableIgnoredColliderTimer <= 0)
            {
                ignoreCollider = null;
            }
        }

        if (ignoreSelfDamage && timer > 0.5f)
        {
            ignoreSelfDamage = false;
        }

        if(explosiveLifetimeLight)
        {
            explosiveLifetimeLight.transform.position = transform.position + Vector3.up * 0.2f;
            // Lerp with deltaTime eases the emission rate toward 8.
            explosiveLifetimeLight.emissionRate = Mathf.Lerp(explosiveLifetimeLight.emissionRate, 8, Time.deltaTime);
        }

        // Expiry is suspended while a delayed explosion is armed (disableLifeTimer).
        if (!disableLifeTimer && lifetime > 0 && timer >= lifetime)
        {
            if (projectileTrail)
            {
                projectileTrail.OnProjectileDestroy();
            }

            if (explosiveLifetimeLight)
            {
                explosiveLifetimeLight.emissionRate = 0;
                explosiveLifetimeLight.Stop();
            }

            DestroyObject ();
        }
        else
        {
            // Counts down an armed delayed explosion and removes the shot when it reaches zero.
            if (explosionTimer > 0)
            {
                explosionTimer -= Time.deltaTime;
                if (explosionTimer <= 0)
                {
                    DestroyObject();
                    return;
                }
            }

            #region checkid
            // Builds a jagged arc from this shot to its pair. Each step heads toward the pair with
            // noise and a random length, adding a vertex, until a step lands within 0.1 of the
            // pair.
            if (effect == Weapon.Effect.eBola && pair != null)
            {
                Vector3 lpos = transform.position;
                int i = 1;

                line.SetPosition(0, transform.position);
                line.SetPosition(1, pair.transform.position);

                while (Vector3.Distance(pair.transform.position, lpos) > 0.1f)
                {
                    line.SetVertexCount(i + 1);

                    fwd = pair.transform.position - lpos;
                    fwd.Normalize();
                    fwd = Randomize(fwd, inaccuracy);
                    fwd *= Random.Range(arcLength * arcVariation, arcLength);
                    fwd += lpos;
                    line.SetPosition(i, fwd);
                    lpos = fwd;
                    i++;
                }

                // The beam damages everything on the straight segment between the pair, using the
                // raw damage field rather than currentDamage, limited per target by CanDamage.
                RaycastHit[] hits = Physics.RaycastAll(new Ray(transform.position, pair.transform.position - transform.position), Vector3.Distance(transform.position, pair.transform.position));

                foreach (var hit in hits)
                {
                    EnemyController enemyController = hit.transform.GetComponent<EnemyController>();
                    PlayerController player = hit.transform.GetComponent<PlayerController>();
                    iDestroyableObject destroyableObject = hit.transform.GetComponent<iDestroyableObject>();

                    if (null != enemyController)
                    {
                        // Enemy shots never damage enemies through the beam.
                        if (netId != ENEMY_BULLET_ID)
                        {
                            if (CanDamage(hit.transform.gameObject))
                            {
                                Projectile.DamageDealt damageDealt = enemyController.TakeDamage(damage, transform.forward, playerController, -0.01f);

                                if(damageDealt.dead)
                                {
                                    OnEnemyKilled(enemyController);
                                }
                            }
                        }
                    }
                    else if (null != player && (!ignoreSelfDamage || player != playerController))
                    {
                        // A Shield-tagged collider on a player blocks the beam damage to that
                        // player.
                        if (hit.collider.tag != "Shield")
                        {
                            if(CanDamage(hit.transform.gameObject))
                            {
                                player.TakeDamage(damage, GetDamageSource(), GetDamageSourceId(), playerController);
                            }
                        }
                    }
                    else if(destroyableObject != null)
                    {
                        if (CanDamage(hit.transform.gameObject))
                        {
                            destroyableObject.TakeDamage(damage, playerController, hit.point, 0);
                        }
                    }
                }
            }
            #endregion
            // The area pulse runs every frame; CanAoEDamage limits each target to one tick per
            // info.aoEInterval, apart from the contact cooldown of direct hits.
            if (info != null && info.aoERadius > 0)
            {
                Collider[] hits = Physics.OverlapSphere(transform.position, info.aoERadius);

                foreach (var hit in hits)
                {
                    EnemyController enemyController = hit.GetComponent<EnemyController>();
                    PlayerController player = hit.GetComponent<PlayerController>();
                    iDestroyableObject destroyableObject = hit.GetComponent<iDestroyableObject>();

                    if (null != enemyController)
                    {
                        if (CanAoEDamage(hit.gameObject))
                        {
                            Projectile.DamageDealt damageDealt = enemyController.TakeDamage(info.aoEDamage, transform.forward, playerController, -0.01f);

                            if (damageDealt.dead)
                            {
                                OnEnemyKilled(enemyController);
                            }
                        }
                    }
                    else if (null != player && (!ignoreSelfDamage || player != playerController))
                    {
                        if (CanAoEDamage(hit.gameObject))
                        {
                            player.TakeDamage(info.aoEDamage, GetDamageSource(), GetDamageSourceId(), playerController);
                        }
                    }
                    else if (destroyableObject != null)
                    {
                        if (CanAoEDamage(hit.gameObject))
                        {
                            destroyableObject.TakeDamage(info.aoEDamage, playerController, transform.position, 0);
                        }
                    }
                }
            }
        }



        // Off-screen culling applies only outside competitive games, to non-enemy, non-eBola
        // shots, and only when projectileMaxDistance is positive. The activeSelf test skips shots
        // already removed earlier in this Update.
        if (Singleton<Game>.Exists && !Singleton<Game>.Instance.isCompetitve && netId != ENEMY_BULLET_ID && WeaponDatabase.Instance.projectileMaxDistance > 0 && 
            this.gameObject.activeSelf && Singleton<CameraController>.Exists && effect != Weapon.Effect.eBola && Singleton<CameraController>.Instance.DistanceToScreen(new Vector2(this.transform.position.x, this.transform.position.z)) > WeaponDatabase.Instance.projectileMaxDistance)
        {
            DestroyObject();
        }
    }

    void LateUpdate ()
    {
        // Runs after movement: starting at the head, each prev link is pulled to 0.6 units from
        // the link ahead of it, in the direction it already lies. The walk stops after 100 links.
        if (info != null && info.effect == Weapon.Effect.Hellwhip && null != prev && latest)
        {
            Projectile pos = this;
            for (int i = 0; i < 100 && null != pos.prev; pos = pos.prev, i++)
            {
                Vector3 direction = pos.prev.transform.position - pos.transform.position;
                Vector3 normalizedDirection = direction.normalized;
                pos.prev.transform.position = pos.transform.position + normalizedDirection * 0.6f;
            }
        }

        if (stickToTransform)
        {
            // A deactivated target releases the shot, which stays where it was.
            if (!stickToTransform.gameObject.activeInHierarchy)
            {
                stickToTransform = null;
            }
            else
            {
                // The offset is turned by the target's yaw change since sticking. An offset
                // (1,0,0) recorded at yaw 0 becomes (0,0,-1) once the target has turned to yaw 90.
                transform.position = stickToTransform.position + Quaternion.Euler(0, stickToTransform.eulerAngles.y - fixedStartAngle, 0) * fixedPosition;
                transform.rotation = stickToTransform.rotation * fixedRotation;
            }
        }
    }

    void FixedUpdate ()
    {
        // Lerp with t = 1 gives the pair's velocity exactly, so the link moves with its neighbour.
        if (info != null && info.effect == Weapon.Effect.Hellwhip && null != pair)
        {
            if (null != pair)
            {
                body.velocity = Vector3.Lerp(body.velocity, pair.GetComponent<Rigidbody>().velocity, 1);
            }
        }

        if (useSpeedOverTime)
        {
            // Keeps the direction and sets the speed to baseSpeed * (1 + curve); a zero velocity
            // stays zero.
            body.velocity = body.velocity.normalized * (baseSpeed + speedOverTime.Evaluate(lifeState) * baseSpeed);
        }

        if (useRaycast)
        {
            // Raycast fills and returns the shared hitObj field.
            hitObj = Raycast();

            if (!hitObj.isEmpty)
            {
                // Reflection case: shields, immortal players, and, with reflectOnCollision,
                // anything that is not a character or destroyable.
                if (hitObj.isShield || (null != hitObj.player && hitObj.player.isImmortal) || (reflectOnCollision && null == hitObj.player && null == hitObj.enemy && hitObj.destroyableObject == null))
                {
                    ShieldDome shield = hitObj.GetComponent<ShieldDome>();

                    // A shield dome still takes damage even though the shot bounces.
                    if (null != shield && damageOnHit)
                        shield.TakeDamage(currentDamage);

                    OnRicochet(hitObj.hit.point, hitObj.hit.normal, hitObj.gameObject);

                    // Snaps to the contact point and mirrors the horizontal velocity about the hit
                    // normal; the vertical velocity becomes 0.
                    transform.position = hitObj.hit.point;

                    Vector2 reflection = CoreUtil.Reflect(new Vector2(body.velocity.x, body.velocity.z), new Vector2(hitObj.hit.normal.x, hitObj.hit.normal.z).normalized);
                    body.velocity = new Vector3(reflection.x, 0, reflection.y);

                    ricocheted = true;
                    numOfRicochets++;

                    // Clears any ignored collider so the reflected shot can hit it again.
                    if(ignoreCollider)
                    {
                        ignoreCollider = null;
                        enableIgnoredColliderTimer = 0;
                    }

                    // A reflecting collider below a player hands ownership to that player, who is
                    // recorded once for ricochet kill credit.
                    if (null == hitObj.player)
                    {
                        PlayerController player = hitObj.gameObject.GetComponentInParent<PlayerController>();
                        if (null != player)
                        {
                            playerController = player;
                            if (!ricochetedByPlayers.Contains(player))
                            {
                                ricochetedByPlayers.Add(player);
                            }
                        }
                    }

                    // A reflected enemy shot stops counting as one and can now damage enemies.
                    netId = 0;
                }
                else
                {
                    // Stays true unless a branch below takes over the shot; true sends it to
                    // OnWallCollision for removal and hit VFX.
                    bool destroyed = true;

                    if (damageOnHit || stickOnHit || explodeOnHit)
                    {
                        if (stickOnHit)
                        {
                            // Sticking here applies to characters and destroyables; walls are
                            // handled by OnWallCollision.
                            if (hitObj.enemy != null || hitObj.player != null || hitObj.destroyableObject != null)
                            {
                                destroyed = false;

                                body.velocity = Vector3.zero;
                                transform.position = hitObj.hit.point;

                                if(hitObj.player)
                                {
                                    stickToTransform = hitObj.player.model.torsoTransform;
                                }
                                else
                                {
                                    stickToTransform = hitObj.hit.transform;
                                }

                                // Offsets are recorded against the target so LateUpdate can
                                // reapply them every frame.
                                fixedPosition = transform.position - stickToTransform.position;
                                fixedRotation = Quaternion.Inverse(stickToTransform.rotation) * transform.rotation;
                                fixedStartAngle = stickToTransform.eulerAngles.y;
                            }
                        }

                        if (explodeOnHit)
                        {

                            if (currentSplashRadius > 0)
                            {
                                if(hitObj.enemy != null || hitObj.player != null || hitObj.destroyableObject != null)
                                {
                                    // A delay arms the timer and suspends expiry. Without one the
                                    // shot explodes now, and later DestroyObject calls in this
                                    // step return early.
                                    if (explosionDelay > 0)
                                    {
                                        explosionTimer = explosionDelay;
                                        disableLifeTimer = true;
                                    }
                                    else
                                    {
                                        DestroyObject();
                                    }
                                }
                                
                            }
                        }

                        if (damageOnHit)
                        {
                            // Enemy shots skip this branch, so they do no damage to enemies here.
                            if (null != hitObj.enemy && netId != ENEMY_BULLET_ID)
                            {
                                Projectile.DamageDealt damageDealt = hitObj.enemy.TakeDamage(currentDamage, transform.forward, playerController, -0.01f);

                                // A kill takes the shot away from OnWallCollision: it is either
                                // removed or pierces on.
                                if (damageDealt.dead)
                                {
                                    OnEnemyKilled(hitObj.enemy);
                                    destroyed = false;

                                    if (destroyOnHit)
                                    {
                                        DestroyObject();
                                    }
                                    else
                                    {
                                        damage += damageChangeOnHit;

                                        if (splitOnHit)
                                        {
                                            // facingAngle = atan2(z, x) of the velocity in
                                            // degrees. Moving along +x with splitAngle 45, the new
                                            // shot heads at +45 (toward +z) and this one at -45;
                                            // both speeds are reset to baseSpeed plus upVelocity.
                                            float facingAngle = -velAngle;

                                            Projectile p1 = Pool.Instantiate(info.projectilePrefab).GetComponent<Projectile>();
                                            p1.transform.position = transform.position;
                                            p1.SpawnReset();
                                            p1.rotation = -(facingAngle + splitAngle);
                                            rotation = -(facingAngle - splitAngle);
                                            p1.info = info;
                                            p1.damage = damage * splitDamage;
                                            damage *= splitDamage;
                                            p1.playerController = playerController;

                                            float angle = (facingAngle + splitAngle) * Mathf.Deg2Rad;
                                            p1.GetComponent<Rigidbody>().velocity = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * baseSpeed + Vector3.up * upVelocity;

                                            angle = (facingAngle - splitAngle) * Mathf.Deg2Rad;
                                            body.velocity = (new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * baseSpeed + Vector3.up * upVelocity);
                                        }
                                    }
                                }
                                else if (null != playerController && baseLifeSteal > 0 && damageDealt.damage > 0)
                                {
                                    // Lifesteal applies only to hits that do not kill.
                                    playerController.TakeDamage(-damageDealt.damage * baseLifeSteal, DamageSource.PlayerWeapon, "LifeSteal");
                                }
                            }
                            else if (null != hitObj.player && ((ricocheted || playerController != hitObj.player)))
                            {
                                Projectile.DamageDealt damageDealt = hitObj.player.TakeDamage(currentDamage, GetDamageSource(), GetDamageSourceId(), playerController);

                                // An inactive result is handled like an enemy kill: the shot is
                                // removed or pierces.
                                if (damageDealt.inactive)
                                {
                                    destroyed = false;

                                    if (destroyOnHit)
                                    {
                                        DestroyObject();
                                    }
                                    else
                                    {
                                        damage += damageChangeOnHit;
                                    }
                                }
                                else if (null != playerController && baseLifeSteal > 0 && damageDealt.damage > 0)
                                {
                                    playerController.TakeDamage(-damageDealt.damage * baseLifeSteal, DamageSource.PlayerWeapon, "LifeSteal");
                                }
                            }
                            else if (hitObj.destroyableObject != null)
                            {
                                hitObj.destroyableObject.TakeDamage(currentDamage, playerController, hitObj.hit.point, 0);
                            }
                            else if (null != hitObj.GetComponent<Projectile>())
                            {
                                // The other projectile is removed and this one then ends in
                                // OnWallCollision.
                                hitObj.GetComponent<Projectile>().HitByWeapon();
                            }
                        }
                    }

                    if (destroyed)
                    {
                        OnWallCollision(hitObj);
                    }
                }
            }
        }
        else if (raycastCollisionCheck)
		{
			// Tunneling guard: if the body moved farther than its smallest extent since the last
			// step, the travelled path is raycast and the body is pulled back to partialExtent
			// before the first non-trigger hit.
			const int layerMask = ~(0x81004);

			Vector3 movement = body.position - prevPosition;
			float sqrMovementMagnitude = movement.sqrMagnitude;

			if (sqrMovementMagnitude > sqrMinimumExtent)
			{
				float movementMagnitude = Mathf.Sqrt(sqrMovementMagnitude);
			    RaycastHit hitInfo;

				if (Physics.Raycast(prevPosition, movement, out hitInfo, movementMagnitude, layerMask))
				{
					if (hitInfo.collider != null && !hitInfo.collider.isTrigger)
					{
						if(body != null)
						{
							body.position = hitInfo.point - (movement / movementMagnitude) * partialExtent;
						}
					}
				}
			}
		}

        // Updated on every step, whichever branch ran.
        prevPosition = body.position;

        // Adds random horizontal drift, then rescales to the old speed so only the direction
        // changes. With trajectoryRandomization 1, inaccuracy 0.1 and spread 1, each axis shifts
        // by up to ±0.1.
        if (trajectoryRandomization > 0f)
        {
            float weaponConf = 1.0f;

            if(weapon != null)
            {
                weaponConf = weapon.spreadMultiplier;
            }

            var vel = body.velocity;
            vel.x += UnityEngine.Random.Range(-trajectoryRandomization, trajectoryRandomization) * inaccuracy * weaponConf;
            vel.z += UnityEngine.Random.Range(-trajectoryRandomization, trajectoryRandomization) * inaccuracy * weaponConf;
            body.velocity = vel.normalized * body.velocity.magnitude;

            // LookRotation aims the local z axis along the velocity, unlike the rotation property,
            // which aims +x.
            transform.rotation = Quaternion.LookRotation(body.velocity, Vector3.up);
        }
    }

    /// <summary>
    /// Credits a kill to every reflecting player as PlayerRicochet and checks the ricochet and
    /// kill-count achievements.
    /// </summary>
    void OnEnemyKilled(EnemyController enemy)
    {
        if (null == enemy) return;

        enemyKills++;

        for (int i = 0; i < ricochetedByPlayers.Count; i++)
        {
            if (numOfRicochets >= 3)
            {
                CoreUtil.Events.SendAchievementUnlocked("Gunkata");
            }

            ricochetedByPlayers[i].OnEnemyKilledEvent(enemy, DamageSource.PlayerRicochet, "Shield", enemyKills, numOfRicochets);
        }

        // The owner gets weapon or ability credit only if it is not already among the reflecting
        // players; since a ricochet makes the reflector the owner, a reflector is credited only as
        // a ricochet.
        if (null != playerController && !ricochetedByPlayers.Contains(playerController))
        {
            if (numOfRicochets >= 3)
            {
                CoreUtil.Events.SendAchievementUnlocked("Gunkata");
            }

            if(info != null && info.id == "eBola" && enemyKills >= 20)
            {
                CoreUtil.Events.SendAchievementUnlocked("Danger_High_Voltage");
            }

            playerController.OnEnemyKilledEvent(enemy, ability != null ? DamageSource.PlayerAbility : DamageSource.PlayerWeapon, ability != null ? ability.id : (null != playerController ?  info.id : "Magic"), enemyKills, numOfRicochets);
        }
    }

    /// <summary>
    /// The ability comes first, then the owning player; a shot with neither counts as enemy fire.
    /// </summary>
    DamageSource GetDamageSource()
    {
        if (ability != null && ability.id != null)
            return DamageSource.PlayerAbility;

        if(null != playerController)
            return DamageSource.PlayerWeapon;

        return DamageSource.Enemy;
    }

    /// <summary>
    /// Follows the same priority as GetDamageSource, falling back to "EnemyWeapon".
    /// </summary>
    string GetDamageSourceId()
    {
        if (ability != null && ability.id != null)
            return ability.id;

        if (null != playerController && info != null && info.id != null)
            return info.id;

        return "EnemyWeapon";
    }

    /// <summary>
    /// Final handling of a hit that nothing else took over. eBola shots just stop; others snap to
    /// the hit point and are removed unless they stick.
    /// </summary>
    void OnWallCollision(HitObject hitObj)
    {
        if (effect == Weapon.Effect.eBola)
        {
            body.velocity = Vector3.zero;
        }
        else
        {
            transform.position = hitObj.hit.point;

            if(stickOnHit)
            {
                body.velocity = Vector3.zero;

                if (explodeOnHit)
                {
                    // Expiry is suspended for a stuck explosive, so only the delay or the
                    // immediate removal ends it.
                    disableLifeTimer = true;

                    if (explosionDelay > 0)
                    {
                        explosionTimer = explosionDelay;
                    }
                    else
                    {
                        DestroyObject();
                    }
                }
            }
            else
            {
                DestroyObject();
            }

            
        }

        // Hit VFX depends on what was struck; flesh effects appear only with Normal gore, and
        // enemy build types other than Human and Robot get none.
        var enemy = hitObj.enemy;
        if(enemy != null)
        {
            switch(enemy.buildType)
            {
                case EnemyController.EnemyBuildType.Human:
                    if (Settings.current.goreType == GoreType.Normal)
                    {
                        HitVFX(hitObj.hit.point, hitObj.hit.normal, fleshHitEffectID);
                    }
                    break;
                case EnemyController.EnemyBuildType.Robot:
                    HitVFX(hitObj.hit.point, hitObj.hit.normal, metalHitEffectID);
                    break;
            }
        }
        else if(hitObj.player != null)
        {
            HitVFX(hitObj.hit.point, hitObj.hit.normal, metalHitEffectID);
        }
        else if(hitObj.destroyableObject != null)
        {
            HitVFX(hitObj.hit.point, hitObj.hit.normal, wallHitEffectID);
        }
        else
        {
            HitVFX(hitObj.hit.point, hitObj.hit.normal, wallHitEffectID);
        }
    }

    /// <summary>
    /// A negative id means no effect; otherwise a pooled effect is placed at the hit and faced
    /// along the normal.
    /// </summary>
    void HitVFX(Vector3 point, Vector3 normal, int id)
    {
        if (id < 0)
            return;

        Component vfx = ProjectileHitVFXManager.instance.Get(id);
        vfx.transform.position = point;
        vfx.transform.rotation = Quaternion.LookRotation(normal, Vector3.up);
        vfx.gameObject.SetActive(true);
    }

    /// <summary>
    /// Handles physical contacts, separately from the cast in FixedUpdate. With explodeOnCollision
    /// it explodes against enemies, destroyables and players other than the owner, but not walls;
    /// otherwise only Shield contacts spawn VFX.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (explodeOnCollision)
        {
            EnemyController enemyController = collision.gameObject.GetComponent<EnemyController>();
            iDestroyableObject destroyableObject = collision.gameObject.GetComponent<iDestroyableObject>();

            if (null != enemyController)
            {
                DestroyObject();
                return;
            }

            if (destroyableObject != null)
            {
                DestroyObject();
                return;
            }

            PlayerController playerController = collision.gameObject.GetComponent<PlayerController>();
            
            if (null != playerController && playerController != this.playerController)
            {
                DestroyObject();
                return;
            }
        }
        else
        {
            if(collision.gameObject.tag == "Shield")
            {
                HitVFX(collision.contacts[0].point, collision.contacts[0].normal, shieldHitEffectID);
            }
        }
    }

    HitObject hitObj;

    /// <summary>
    /// Resets the shared struct, then casts from one step behind the shot along its velocity over
    /// two steps of travel. At speed 20 with a 0.02 s step, the cast starts 0.4 back and runs 0.8.
    /// </summary>
    HitObject Raycast ()
    {
        hitObj.destroyableObject = null;
        hitObj.enemy = null;
        hitObj.hit = new RaycastHit ();
        hitObj.isEmpty = true;
        hitObj.player = null;

        var ray = new Ray(transform.position - body.velocity * Time.deltaTime, body.velocity);
        // These layers, plus the gate layer when ignoreGates is set, are inverted into the mask of
        // what the cast may hit.
        int layerMask = 4100;
        if (ignoreGates)
        {
            layerMask += 32768;
        }
        layerMask = ~layerMask;

        if (projectileRadius > 0)
        {
			if (Physics.SphereCast(ray, projectileRadius, out hitObj.hit, body.velocity.magnitude * Time.deltaTime * 2f, layerMask))
			{
				hitObj.isEmpty = false;
			}
        }
		else
		{
            float thickness = 0.2f;

            // With no projectileRadius, the thickness comes from the current difficulty, chosen by
            // whether this is an enemy shot.
            if (netId == ENEMY_BULLET_ID)
            {
                thickness = Singleton<Game>.Instance.difficulty.enemyProjectileThickness;
            }
            else
            {
                thickness = Singleton<Game>.Instance.difficulty.playerProjectileThickness;
            }

            if (Physics.SphereCast(ray, thickness, out hitObj.hit, body.velocity.magnitude * Time.deltaTime * 2f, layerMask))
			{
				hitObj.isEmpty = false;
			}
		}

        if (!hitObj.isEmpty)
        {
            // Non-shield triggers are passed through unless they are ignoreShield, and
            // ignoreCollider is always passed through.
            if ((hitObj.hit.collider.isTrigger && !hitObj.isShield && (hitObj.hit.collider != ignoreShield)) || hitObj.hit.collider == ignoreCollider)
            {
                hitObj.isEmpty = true;
            }
            else
            {
                // The player is looked up only when no enemy was found; the destroyable whenever
                // no player was found.
                hitObj.enemy = hitObj.GetComponent<EnemyController>();
                if (null == hitObj.enemy)
                {
                    hitObj.player = hitObj.GetComponent<PlayerController>();
                }

                if (null == hitObj.player)
                {
                    hitObj.destroyableObject = hitObj.GetComponent<iDestroyableObject>();
                }
            }
        }

        return hitObj;
    }

    /// <summary>
    /// Adds noise from the cube -1..1 scaled by inaccuracy2, then renormalizes; 0 returns the input
    /// direction normalized.
    /// </summary>
    Vector3 Randomize (Vector3 v3, float inaccuracy2)
    {
        v3 += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * inaccuracy2;
        v3.Normalize();

        return v3;
    }

    public void HitByWeapon ()
    {
        DestroyObject ();
    }

    public void DestroyObject()
    {
        // One hit can reach more than one removal (explode on hit, then the wall or kill branch);
        // only the first removes the shot, so it explodes once.
        if (!gameObject.activeSelf)
            return;

        // Removing a Hellwhip link detaches it. Its prev becomes the new head and gets lifeScale
        // 100, so the rest of the chain expires quickly, one link after another.
        if (info != null && info.effect == Weapon.Effect.Hellwhip)
        {
            if (null != pair)
            {
                pair.prev = null;
                pair = null;
            }
            if (null != prev)
            {
                prev.pair = null;
                prev.latest = true;
                prev.lifeScale = 100;
                prev = null;
            }
        }

        if (currentSplashRadius > 0f)
        {
            OnExplode(transform.position);
        }

        if(projectileTrail)
        {
            projectileTrail.OnProjectileDestroy();
        }

        Pool.Destroy(gameObject);
    }

    /// <summary>
    /// The first contact with a target is allowed and timestamped. Later ones pass only once
    /// damageInterval has passed. With interval 0.5 and a first hit at 1.0, a hit at 1.3 fails and
    /// one at 1.6 passes and restarts the count.
    /// </summary>
    bool CanDamage(GameObject target)
    {
        for(int i = 0; i < damageInstances.Count; i++)
        {
            if(damageInstances[i].target == target)
            {
                if(damageInstances[i].time < Time.time - damageInterval)
                {
                    damageInstances[i] = new DamageInstance { target = damageInstances[i].target, time = Time.time };
                    return true;
                }

                return false;
            }
        }

        damageInstances.Add(new DamageInstance { target = target, time = Time.time });

        return true;
    }
    /// <summary>
    /// Same rule as CanDamage, using info.aoEInterval, so info must be set; Update only calls it
    /// when it is.
    /// </summary>
    bool CanAoEDamage(GameObject target)
    {
        for (int i = 0; i < aoEDamageInstances.Count; i++)
        {
            if (aoEDamageInstances[i].target == target)
            {
                if (aoEDamageInstances[i].time < Time.time - info.aoEInterval)
                {
                    aoEDamageInstances[i] = new DamageInstance { target = aoEDamageInstances[i].target, time = Time.time };
                    return true;
                }

                return false;
            }
        }

        aoEDamageInstances.Add(new DamageInstance { target = target, time = Time.time });

        return true;
    }

    void OnRicochet (Vector3 point, Vector3 normal, GameObject obj)
    {
    }

    /// <summary>
    /// Kills reported by the explosion are added to enemyKills; the VFX is sized with the unscaled
    /// splashRadius.
    /// </summary>
    void OnExplode (Vector3 point)
    {
        int enemiesKilled = Explosion.CalculateExplosion(point, currentSplashRadius, currentDamage, GetDamageSource(), GetDamageSourceId(), playerController, 0.35f, explotionIgnoreOptions);
        enemyKills += enemiesKilled;

        if(OnDestroyVfxID > 0)
        {
            ProjectileHitVFXManager.instance.Get(OnDestroyVfxID, splashRadius, transform.position).gameObject.SetActive(true);
        }
    }

    public struct Damage
    {
        public float damage;
        public PlayerController byPlayer;
        public StatusEffect[] effects;
    }

    /// <summary>
    /// Result of a TakeDamage call: damage feeds lifesteal, dead marks an enemy kill, inactive
    /// marks a player hit handled like a kill.
    /// </summary>
    public struct DamageDealt
    {
        public float damage;
        public bool dead;
        public bool inactive;
    }

    /// <summary>
    /// Cast result shared between Raycast and FixedUpdate; gameObject and the lookups need a
    /// collider, so use them only when isEmpty is false.
    /// </summary>
    private struct HitObject
    {
        public RaycastHit hit;
        public EnemyController enemy;
        public PlayerController player;
        public iDestroyableObject destroyableObject;
        public bool isEmpty;

        public GameObject gameObject { get { return hit.collider.gameObject; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public bool isShield { get { return gameObject.tag == "Shield"; } }
    }

    /// <summary>
    /// Time of the last accepted hit on one target, used by CanDamage and CanAoEDamage.
    /// </summary>
    private struct DamageInstance
    {
        public GameObject target;
        public float time;
    }
}
