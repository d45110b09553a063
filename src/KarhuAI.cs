/*
 * Runs a burst-firing ranged enemy on top of ShooterAI. The AI job system calls AttackPrimary
 * again and again, and the method returns Running, Success or Failure as it steps through a
 * cooldown, an aim check, a burst of shots and reloads. Each shot spends one round, spawns a
 * pooled projectile along the weapon's forward and calls OnFiring, which plays particles and
 * restarts the shooting animation layer. Update feeds the animator every frame: layer 1 for
 * shooting, 2 for reload and 3 for aiming. The shooting and aiming weights decay toward zero
 * unless firing or aiming raises them again.
 */
using UnityEngine;

using gardador.AI;

public class KarhuAI : ShooterAI {
    // Components
    public new Transform visualRoot;
    public new Transform weaponRoot;
    public Projectile weaponProjectile;
    public ParticleSystem onShootParticles;

    // Stats
    public float projectileDamage = 1f;

    public int burstCount = 4;
    public float burstCooldown = 2f;

    /// <summary>
    /// Shots left in the current burst. It is loaded from burstCount when a burst starts and
    /// counted down once per shot.
    /// </summary>
    int curentBurstCount;
    /// <summary>
    /// Time.time when the current burst began. The cooldown is measured from the start of the
    /// burst, so a long burst eats into the pause before the next one.
    /// </summary>
    float burstStartTime;
    bool isBursting;

    public float orientationChangeSpeed = 5f;
    public float changeOrientationThreshold = 0.1f;
    /// <summary>
    /// Last horizontal heading taken from a frame whose speed passed changeOrientationThreshold. It
    /// starts as world +Z.
    /// </summary>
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

    int movementSpeedHash;
    int attackPrimaryHash;
    int reloadHash;
    /// <summary>
    /// Hashes are cached once so Update and OnFiring avoid string lookups. originalMovementSpeed is
    /// copied after base.Start has run.
    /// </summary>
    public override void Start() {
        base.Start();

        originalMovementSpeed = currentMovementSpeed;
        overrideOrientationDirection = lastGoodDirection;

        movementSpeedHash = Animator.StringToHash("MovementSpeed");
        attackPrimaryHash = Animator.StringToHash("AttackPrimary");
        reloadHash = Animator.StringToHash("Reload");
    }

    protected override void Update() {
        base.Update();

        UpdateOrientations();

        animator.SetLayerWeight(1, shootingAnimationWeight);
        animator.SetLayerWeight(2, reloadAnimationWeight);

        // A Lerp with t = deltaTime moves the weight that fraction of the way to zero each frame.
        // At 60 fps a weight of 1 set by OnFiring falls to about 0.36 after one second.
        shootingAnimationWeight = Mathf.Lerp(shootingAnimationWeight, 0f, Time.deltaTime);

        animator.SetFloat(movementSpeedHash, walkAnimationWeight * walkAnimationSpeed);
    }

    void UpdateOrientations() {
        Vector3 worldVelocity = velocity;
        // velocity is divided by deltaTime before the threshold test, so the test compares a
        // per-second speed. The y component is dropped so the heading stays flat.
        if((worldVelocity / Time.deltaTime).magnitude > changeOrientationThreshold) {
            lastGoodDirection = worldVelocity;
            lastGoodDirection.y = 0f;
        }

        animator.SetLayerWeight(3, aimingAnimationWeight);
        // The aiming weight decays here every frame. AttackPrimary pushes it toward 1 at ten times
        // this rate, so it stays high only while attack calls keep coming.
        aimingAnimationWeight = Mathf.Lerp(aimingAnimationWeight, 0f, Time.deltaTime);
    }

    internal override AIJobStatus AttackPrimary(Transform target) {
        if(!target)
            return AIJobStatus.Failure;

        if(!hasClearShot(target))
            return AIJobStatus.Failure;

        aimingAnimationWeight = Mathf.Lerp(aimingAnimationWeight, 1f, Time.deltaTime * 10f);

        // A fire rate at or below zero would make the 1f / weaponFireRate interval below invalid,
        // so the attack fails first.
        if(weaponFireRate <= 0f)
            return AIJobStatus.Failure;

        // An empty magazine cancels any burst in progress and starts a reload.
        if(currentAmmo <= 0) {
            isBursting = false;
            Reload();
            return AIJobStatus.Failure;
        }

        Vector3 dirToTarget = target.position - this.transform.position;
        // fwd is the cosine between the weapon's forward and the direction to the target.
        // Requiring 0.9 below means the weapon must point within about 26 degrees of the target.
        float fwd = Vector3.Dot(dirToTarget.normalized, weaponRoot.transform.forward);


        // When no burst is running, a finished cooldown with the weapon on target starts a new
        // burst. If the weapon is off target the call returns Running so turning can continue.
        // During the cooldown the call returns Success.
        if(!isBursting) {
            if(Time.time > burstStartTime + burstCooldown) {
                if(fwd < 0.9f)
                    return AIJobStatus.Running;

                isBursting = true;
                burstStartTime = Time.time;
                curentBurstCount = burstCount;
            }
            else
                return AIJobStatus.Success;
        }

        if(isBursting) {
            // The burst ends on the first call after its last shot, not on the shot itself.
            if(curentBurstCount <= 0) {
                isBursting = false;
                return AIJobStatus.Success;
            }
            // Shots are spaced at least 1 / weaponFireRate apart; at a rate of 4 that is 0.25 s.
            // The burst counter drops even when weaponRoot is missing, but ammo only drops when a
            // projectile is spawned.
            if(Time.time > lastShotTime + (1f / weaponFireRate)) {
                lastShotTime = Time.time;
                curentBurstCount--;
                if(weaponRoot) {
                    currentAmmo--;

                    Vector3 projectileDirection = weaponRoot.forward.normalized;

                    Projectile p0 = Pool.Instantiate(weaponProjectile);
                    p0.SpawnReset();
                    p0.transform.position = weaponRoot.position;
                    p0.transform.rotation = Quaternion.LookRotation(projectileDirection);
                    p0.fwd = weaponRoot.forward;
                    p0.netId = Projectile.ENEMY_BULLET_ID;
                    p0.damage = projectileDamage;
                    // lifeScale is the ratio of the prefab's lifetime to CalculateLifetime for
                    // this speed and weaponRange. It uses the same speed that is given to the
                    // Rigidbody on the next line.
                    p0.lifeScale = p0.lifetime / CalculateLifetime(p0.baseSpeed * projectileSpeed, weaponRange);
                    p0.GetComponent<Rigidbody>().velocity = projectileDirection * p0.baseSpeed * projectileSpeed;                        

                    OnFiring();
                }

                return AIJobStatus.Running;
            }
            else
                return AIJobStatus.Running;
        }

        return AIJobStatus.Success;
    }

    protected override void OnFiring() {
        if(onShootParticles)
            onShootParticles.Play();

        shootingAnimationWeight = 1f;
        // Playing at normalized time 0 on layer 1 restarts the attack clip, so every shot in a
        // burst retriggers it.
        animator.Play(attackPrimaryHash, 1, 0f);
        base.OnFiring();
    }
    protected override void OnReloadStarted() {
        // The reload clip restarts on layer 2, and its weight is forced to 1 while the shooting
        // layer is cleared.
        animator.Play(reloadHash, 2, 0f);
        reloadAnimationWeight = 1f;
        shootingAnimationWeight = 0f;
        base.OnReloadStarted();
    }

    protected override void OnReloading() {
        reloadAnimationWeight = 1f;
        shootingAnimationWeight = 0f;
        base.OnReloading();
    }

    protected override void OnReloadFinished() {
        reloadAnimationWeight = 0f;
        shootingAnimationWeight = 0f;
        base.OnReloadFinished();
    }
}
