/*
 * Runs a boss enemy whose primary attack fires volleys of burstCount pellets in a random cone, one
 * volley every fireRatePrecalc seconds, until the magazine is spent. It then rests for reloadTime
 * before allowAttack reopens. Ammo −1 marks an emptied magazine, and the next allowed
 * AttackPrimary call refills it to magazineSize. OnEnable clears the path and installs
 * ShotgunnerMinibossAI with MovementSteering. Update drives animator layers 1–3 and the walk
 * speed.
 */
using System;
using UnityEngine;

using gardador.AI;
using gardador.Pathfinding;

public class MinibossShotgunner : ShooterAI {
    /// <summary>
    /// Interval between volleys, taken once in Start as 1 / weaponFireRate, so later fire-rate
    /// changes are not seen.
    /// </summary>
    float fireRatePrecalc;
    float lastShootTime;
    /// <summary>
    /// Time the magazine last ran dry; allowAttack stays closed until reloadTime after it.
    /// </summary>
    float lastBurstTime;

    // Components
    public Transform weaponRoot;
    public Projectile weaponProjectile;
    public ParticleSystem onShootParticles;

    // Stats
    public int burstCount = 8;
    public float projectileDamage = 1f / 5f;
    [Range(0f,1f)]
    public float spread = 0.35f;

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

    public override void Start() {
        this.pathfindingAgent = GetComponent<PathfindingAgent>();
        
        fireRatePrecalc = 1f / weaponFireRate;

        originalMovementSpeed = currentMovementSpeed;
        overrideOrientationDirection = lastGoodDirection;

        base.Start();
    }

    void OnEnable() {
        if(!pathfindingAgent)
            this.pathfindingAgent = GetComponent<PathfindingAgent>();

        pathfindingAgent.Clear();

        AssignJob(new ShotgunnerMinibossAI() { frequency = 0.1f });
        AddJob(new MovementSteering());
    }

    protected override void Update() {
        base.Update();

        UpdateOrientations();

        animator.SetLayerWeight(1, shootingAnimationWeight);
        animator.SetLayerWeight(2, reloadAnimationWeight);

        shootingAnimationWeight = Mathf.Lerp(shootingAnimationWeight, 0f, Time.deltaTime);

        animator.SetFloat("MovementSpeed", walkAnimationWeight * walkAnimationSpeed);
    }

    void UpdateOrientations() {
        Vector3 worldVelocity = velocity;
        if((worldVelocity / Time.deltaTime).magnitude > changeOrientationThreshold) {
            lastGoodDirection = worldVelocity;
            lastGoodDirection.y = 0f;
        }
        animator.SetLayerWeight(3, aimingAnimationWeight);
    }

    /// <summary>
    /// With a reloadTime of 3, attacks are refused for 3 s after the magazine empties.
    /// </summary>
    public override bool allowAttack {
        get { return Time.time > lastBurstTime + reloadTime; }
    }

    internal override AIJobStatus AttackPrimary(Transform target) {
        if(!allowAttack)
            return AIJobStatus.Failure;

        // −1 is set when the magazine empties, so the first call after the rest starts with a full
        // magazine.
        if(this.currentAmmo == -1)
            currentAmmo = magazineSize;

        if(currentAmmo > 0) {
            // Between volleys the call returns Running, so the job keeps this attack active.
            if(Time.time > lastShootTime + fireRatePrecalc) {
                Vector3 dirToTarget = target.position - this.transform.position;
                float fwd = Vector3.Dot(dirToTarget.normalized, weaponRoot.transform.forward);
                for(int i = 0; i < burstCount; i++) {
                    if(weaponRoot) {
                        // Each pellet adds random offsets of up to ±spread along right and up
                        // before normalizing. With spread 0.35 a pellet can stray about 26 degrees
                        // at the corners of the cone.
                        Vector3 projectileDirection = (weaponRoot.forward + (weaponRoot.right * UnityEngine.Random.Range(-spread, spread)) + (weaponRoot.up * UnityEngine.Random.Range(-spread, spread))).normalized;

                        Projectile p0 = Pool.Instantiate(weaponProjectile);
                        p0.SpawnReset();
                        p0.transform.position = weaponRoot.position;
                        p0.transform.rotation = Quaternion.LookRotation(projectileDirection);
                        p0.fwd = weaponRoot.forward;
                        p0.netId = Projectile.ENEMY_BULLET_ID;
                        p0.damage = projectileDamage;
                        p0.lifeScale = p0.lifetime / CalculateLifetime(p0.baseSpeed * projectileSpeed, weaponRange);
                        p0.GetComponent<Rigidbody>().velocity = projectileDirection * p0.baseSpeed * projectileSpeed;
                    }
                }
                AudioCore.Play(attackSounds, transform.position);
                onShootParticles.Play();
                // A whole volley costs one round, so magazineSize counts volleys, not pellets.
                currentAmmo--;
                lastShootTime = Time.time;
            }
            else
                return AIJobStatus.Running;
        }
        else {
            // Marks the empty magazine and starts the rest period. Success is reported once per
            // emptied magazine.
            currentAmmo = -1;
            lastBurstTime = Time.time;
            return AIJobStatus.Success;
        }
        return AIJobStatus.Running;
    }
}
