/*
 * Runs a boss enemy on ShooterAI with two attacks, driven by the GrenadierMinibossAI job installed
 * in OnEnable. The primary attack throws bursts of grenades with random sideways spread. The
 * secondary attack is a shocknova that damages every player inside shocknovaRange, on its own
 * cooldown. The magazine holds two bursts and is set before base.Start. Both Update and the
 * allowAttack getter start a reload when it is empty. The aiming weight chases 1 or 0 following
 * allowAttack. When the Miniboss component finishes healing, OnHealingDone tosses one harmless
 * grenade backward.
 */
using UnityEngine;

using gardador.AI;
using gardador.Pathfinding;

public class MinibossGrenadier : ShooterAI {
    // Components
    public new Transform visualRoot;
    public new Transform weaponRoot;
    public Projectile weaponProjectile;
    public ParticleSystem onShootParticles;

    // Stats
    public float grenadeSpeed = 10f;
    public float grenadeDamage = 0.33f;
    public float grenadeSplashRange = 2f;

    public int burstCount = 4;
    public float burstCooldown = 2f;
    [Range(0f,1f)][Tooltip("Multiplier of 180 degrees")]
    public float spread = 0.15f;

    int curentBurstCount;
    float burstStartTime;
    bool isBursting;

    public float orientationChangeSpeed = 5f;
    public float changeOrientationThreshold = 0.1f;
    Vector3 lastGoodDirection = new Vector3(0,0,1);

    float walkAnimationSpeed = 0.5f;
    public float walkSpeedThreshold = 0.2f;
    public float runSpeedThreshold = 0.6f;

    float overrideOrientationWeight;
    Vector3 overrideOrientationDirection;
    float shootingAnimationWeight;
    float reloadAnimationWeight;
    float aimingAnimationWeight;

    float movementSpeed;
    float originalMovementSpeed;

    float lastShocknovaTime;
    public ParticleSystem shocknovaVFX;
    public float shocknovaRange = 3f;
    public float shocknovaDamage = 1f / 10f;
    public float shocknovaCooldown = 2f;

    public override void Start() {
        // These are set before base.Start runs. With burstCount 4 the magazine holds 8 grenades,
        // which is two bursts.
        this.magazineSize = this.burstCount * 2;
        this.currentAmmo = this.burstCount * 2;

        base.Start();

        originalMovementSpeed = currentMovementSpeed;
        overrideOrientationDirection = lastGoodDirection;

        // Scales the effect with the damage radius: a range of 3 gives a start size of 9.
        shocknovaVFX.startSize = 3f * shocknovaRange;

        Miniboss miniboss = GetComponent<Miniboss>();
        // This needs a Miniboss component on the same object; the handler fires each time healing
        // ends.
        miniboss.OnHealingEnd += OnHealingDone;
    }

    protected override void Update() {
        base.Update();

        UpdateOrientations();

        animator.SetLayerWeight(1, shootingAnimationWeight);
        animator.SetLayerWeight(2, reloadAnimationWeight);

        shootingAnimationWeight = Mathf.Lerp(shootingAnimationWeight, 0f, Time.deltaTime);

        animator.SetFloat("MovementSpeed", walkAnimationWeight * walkAnimationSpeed);

        // Reloading waits until a burst is over, so an in-progress burst is not cut short here.
        if(currentAmmo <= 0 && !isBursting)
            Reload();

        // Reading allowAttack can itself start a reload. A Lerp factor of deltaTime × 20 makes the
        // aiming weight settle within a fraction of a second.
        aimingAnimationWeight = Mathf.Lerp(aimingAnimationWeight, (allowAttack ? 1 : 0), Time.deltaTime * 20f);
        overrideOrientationWeight = Mathf.Lerp(overrideOrientationWeight, (allowAttack ? 1 : 0), Time.deltaTime * 10f);
    }

    /// <summary>
    /// Runs on every enable, including reuse. It clears any stale path and replaces the job set
    /// with the boss AI, which ticks at a frequency of 0.1, plus steering.
    /// </summary>
    void OnEnable() {
        if(!pathfindingAgent)
            this.pathfindingAgent = GetComponent<PathfindingAgent>();

        pathfindingAgent.Clear();

        AssignJob(new GrenadierMinibossAI() { frequency = 0.1f});
        AddJob(new MovementSteering());
    }

    void UpdateOrientations() {
        Vector3 worldVelocity = velocity;
        // velocity is divided by deltaTime to give a per-second speed before the threshold test.
        // The heading is kept flat.
        if((worldVelocity / Time.deltaTime).magnitude > changeOrientationThreshold) {
            lastGoodDirection = worldVelocity;
            lastGoodDirection.y = 0f;
        }
        animator.SetLayerWeight(3, aimingAnimationWeight);
    }

    internal override AIJobStatus AttackPrimary(Transform target) {
        if(!target)
            return AIJobStatus.Failure;

        // A zero fire rate reports Success without firing, which avoids the division by
        // weaponFireRate below.
        if(weaponFireRate <= 0f)
            return AIJobStatus.Success;

        if(currentAmmo <= 0) {
            isBursting = false;
            Reload();
            return AIJobStatus.Failure;
        }

        Vector3 worldDir = (target.position - this.transform.position);
        float fwd = Vector3.Dot(worldDir.normalized, weaponRoot.transform.forward);
        // A cosine of 0.5 accepts targets within 60 degrees of the weapon's forward. Otherwise the
        // call returns Running while the boss turns.
        if(fwd < 0.5f)
            return AIJobStatus.Running;

        // A new burst starts only after burstCooldown has passed since burstStartTime; until then
        // the call fails.
        if(!isBursting) {
            if(Time.time > burstStartTime + burstCooldown) {
                isBursting = true;
                burstStartTime = Time.time;
                curentBurstCount = burstCount;
            }
            else
                return AIJobStatus.Failure;
        }

        if(isBursting) {
            // Running dry mid-burst ends the burst at once and starts a reload.
            if(currentAmmo <= 0) {
                curentBurstCount = 0;
                Reload();
            }

            if(curentBurstCount <= 0) {
                isBursting = false;
                // burstStartTime is also set when the burst ends, so the cooldown here and in
                // allowAttack is counted from the end of the last burst.
                burstStartTime = Time.time;
                return AIJobStatus.Success;
            }
            // A call that throws a grenade falls through to Success at the end. A call that is
            // waiting between throws returns Running.
            if(Time.time > lastShotTime + (1f / weaponFireRate)) {
                lastShotTime = Time.time;
                curentBurstCount--;
                if(weaponRoot) {
                    currentAmmo--;

                    Projectile p00 = Pool.Instantiate(weaponProjectile);
                    p00.transform.position = weaponRoot.position;
                    // The direction is forward plus right × r × spread, with r in −1..1, then
                    // flattened and normalized. With spread 0.15 a grenade deviates by at most
                    // about 8.5 degrees.
                    Vector3 grenadeDirection = (weaponRoot.transform.forward + weaponRoot.transform.right * Random.Range(-1f, 1f) * spread);
                    grenadeDirection.y = 0f;
                    grenadeDirection.Normalize();
                    p00.transform.rotation = Quaternion.LookRotation(grenadeDirection);
                    p00.fwd = grenadeDirection;
                    p00.GetComponent<Rigidbody>().velocity = grenadeDirection * grenadeSpeed;
                    p00.netId = Projectile.ENEMY_BULLET_ID;
                    p00.splashRadius = grenadeSplashRange;
                    p00.damage = grenadeDamage;
                    p00.SpawnReset();
                }
                // OnFiring runs even when weaponRoot is missing and nothing was spawned.
                OnFiring();
            }
            else
                return AIJobStatus.Running;
        }
        return AIJobStatus.Success;
    }

    public override bool allowSecondaryAttack {
        get { return Time.time > lastShocknovaTime + shocknovaCooldown; }
    }

    internal override AIJobStatus AttackSecondary(Transform target) {
        if(Time.time >= lastShocknovaTime + shocknovaCooldown) {
            shocknovaVFX.Play();
            for(int i = 0; i < Singleton<Game>.Instance.players.Count; i++) {
                // Squared distances avoid a square root; with range 3 a player is hit when
                // sqrMagnitude is below 9.
                if((transform.position - Singleton<Game>.Instance.players[i].transform.position).sqrMagnitude < (shocknovaRange * shocknovaRange)) {
                    Singleton<Game>.Instance.players[i].TakeDamage(shocknovaDamage, DamageSource.Enemy, "Grenadier boss melee", null);
                }
            }

            // The cooldown restarts only after a nova has fired.
            lastShocknovaTime = Time.time;
        }
        else
            return AIJobStatus.Failure;
        return AIJobStatus.Success;
    }

    /// <summary>
    /// This getter has a side effect: reading it with exactly zero ammo starts a reload.
    /// </summary>
    public override bool allowAttack {
        get {
            if(currentAmmo == 0)
                Reload();

            return Time.time >= burstStartTime + burstCooldown && currentAmmo > 0;
        }
    }

    protected override void OnFiring() {
        if(onShootParticles)
            onShootParticles.Play();

        shootingAnimationWeight = 1f;
        animator.Play("AttackPrimary", 1, 0f);
        base.OnFiring();
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, shocknovaRange);
    }

    /// <summary>
    /// Throws a grenade backward with up to ±0.2 sideways jitter. The y of 0.2 before normalizing
    /// gives a slight upward arc. Damage is 0, so it only produces the splash effect.
    /// </summary>
    void OnHealingDone() {
        Projectile grenade = Pool.Instantiate(weaponProjectile);
        grenade.transform.position = weaponRoot.position;
        Vector3 grenadeDirection = (-transform.forward + transform.right * Random.Range(-0.2f,0.2f));
        grenadeDirection.y = 0.2f;
        grenadeDirection.Normalize();
        grenade.transform.rotation = Quaternion.LookRotation(grenadeDirection);
        grenade.fwd = grenadeDirection;
        grenade.GetComponent<Rigidbody>().velocity = grenadeDirection * 10f;
        grenade.netId = Projectile.ENEMY_BULLET_ID;
        grenade.splashRadius = 0.5f;
        grenade.damage = 0f;
        grenade.SpawnReset();
    }
}
