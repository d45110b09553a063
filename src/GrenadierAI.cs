/*
 * Grenade-throwing shooter that fires projectiles in timed bursts and drives Animator layers 1–3
 * for shooting, reloading and aiming. AttackPrimary is called repeatedly as a small state machine.
 * It waits out the burst cooldown and for the weapon to face the target, fires burstCount grenades
 * spaced by the fire rate, and reloads when ammo runs out. OnFiring and the reload hooks set the
 * layer weights to 1 or 0, and Update pushes those weights to the Animator and lets the shooting
 * weight fade.
 */
using UnityEngine;

public class GrenadierAI : ShooterAI
{
    public Transform visualRoot;
    public Transform weaponRoot;
    public Projectile weaponProjectile;
    public ParticleSystem onShootParticles;
    public float grenadeSpeed = 10.0f;
    public float grenadeDamage = 0.33f;
    public float grenadeSplashRange = 2.0f;
    public int burstCount = 4;
    public float burstCooldown = 2.0f;
    /// <summary>
    /// Shots left in the burst that is running; refilled from burstCount when a burst starts.
    /// </summary>
    private int curentBurstCount;
    /// <summary>
    /// Start time of the latest burst; the next burst waits burstCooldown from this moment, not
    /// from the last shot.
    /// </summary>
    private float burstStartTime;
    private bool isBursting;
    public float orientationChangeSpeed = 5.0f;
    public float changeOrientationThreshold = 0.1f;
    private Vector3 lastGoodDirection = new Vector3(0, 0, 1);
    private float walkAnimationSpeed = 0.5f;
    public float walkSpeedThreshold = 0.2f;
    public float runSpeedThreshold = 0.6f;
    private float overrideOrientationWeight;
    private Vector3 overrideOrientationDirection;
    private float shootingAnimationWeight;
    private float reloadAnimationWeight;
    [HideInInspector]
    public float aimingAnimationWeight;
    private float movementSpeed;
    private float originalMovementSpeed;
    public bool ignoreAiming = false;


    public override void Start()
    {
        base.Start();
        // Captured after base.Start, which sets currentMovementSpeed to walkSpeed.
        originalMovementSpeed = currentMovementSpeed;
        overrideOrientationDirection = lastGoodDirection;
    }

    protected override void Update()
    {
        base.Update();
        UpdateOrientations();
        // Weights are applied before the shooting weight fades, so a weight just set to 1 shows at
        // full strength this frame. The fade is a Lerp toward 0 with t = deltaTime; at 60 fps it
        // keeps about 98.3% per frame.
        animator.SetLayerWeight(1, shootingAnimationWeight);
        animator.SetLayerWeight(2, reloadAnimationWeight);
        shootingAnimationWeight = Mathf.Lerp(shootingAnimationWeight, 0, Time.deltaTime);
        // The walk blend from the base class is halved before it drives the MovementSpeed
        // parameter.
        animator.SetFloat("MovementSpeed", walkAnimationWeight * walkAnimationSpeed);
    }

    private void UpdateOrientations()
    {
        Vector3 dir = velocity;
        // The test divides velocity by deltaTime again, so at 60 fps it compares 60 × velocity
        // against the threshold.
        if ((dir / Time.deltaTime).magnitude > changeOrientationThreshold)
        {
            lastGoodDirection = dir;
            lastGoodDirection.y = 0;
        }

        // Layer 3 is the aiming layer. Other code can raise aimingAnimationWeight, and it fades
        // the same way as the shooting weight.
        animator.SetLayerWeight(3, aimingAnimationWeight);
        aimingAnimationWeight = Mathf.Lerp(aimingAnimationWeight, 0, Time.deltaTime);
    }

    internal override AIJobStatus AttackPrimary(Transform target)
    {
        // Fails unless there is a clear shot, or ignoreAiming is set.
        if (!hasClearShot(target) && !ignoreAiming)
        {
            return AIJobStatus.Failure;
        }

        movementSpeed = 0f;
        overrideOrientationWeight = 1f;

        if (!target)
        {
            return AIJobStatus.Failure;
        }

        // A fire rate of zero or less means this unit never shoots; it reports Success, which also
        // keeps 1 / weaponFireRate below from dividing by zero.
        if (weaponFireRate <= 0)
        {
            return AIJobStatus.Success;
        }

        // An empty magazine cancels any running burst and keeps the job Running while Reload
        // works.
        if (currentAmmo <= 0)
        {
            isBursting = false;
            Reload();
            return AIJobStatus.Running;
        }

        Vector3 dir = target.position - transform.position;
        // The dot product is taken in 3D, height included. Requiring at least 0.9 means the target
        // must lie within about 25.8 degrees of the weapon's forward before a burst starts.
        float dot = Vector3.Dot(dir.normalized, weaponRoot.transform.forward);

        if (!isBursting)
        {
            // Between bursts the job reports Success. With a cooldown of 2 and the last burst
            // starting at t = 10, no new burst starts before t = 12.
            if (Time.time > burstStartTime + burstCooldown)
            {
                if (dot < 0.9f)
                {
                    return AIJobStatus.Running;
                }

                isBursting = true;
                burstStartTime = Time.time;
                curentBurstCount = burstCount;
            }
            else
            {
                return AIJobStatus.Success;
            }
        }

        if (isBursting)
        {
            // The burst has spent all its shots: it ends and the job succeeds.
            if (curentBurstCount <= 0)
            {
                isBursting = false;
                return AIJobStatus.Success;
            }

            // Shots are 1 / weaponFireRate apart; a rate of 4 gives one grenade every 0.25 s until
            // the burst count runs out.
            if (Time.time > lastShotTime + 1 / weaponFireRate)
            {
                lastShotTime = Time.time;
                curentBurstCount -= 1;

                // Without a weaponRoot the shot still counts toward the burst and plays its
                // effects, but it spawns no projectile and uses no ammo.
                if (weaponRoot)
                {
                    currentAmmo -= 1;
                    // The pooled grenade is placed at the muzzle, launched along the weapon's
                    // forward at grenadeSpeed, tagged as an enemy bullet with this unit's splash
                    // and damage, and then SpawnReset is called.
                    Projectile proj = Pool.Instantiate(weaponProjectile);
                    proj.transform.position = weaponRoot.position;
                    proj.transform.rotation = weaponRoot.rotation;
                    proj.fwd = weaponRoot.forward;
                    proj.GetComponent<Rigidbody>().velocity = weaponRoot.forward * grenadeSpeed;
                    proj.netId = Projectile.ENEMY_BULLET_ID;
                    proj.splashRadius = grenadeSplashRange;
                    proj.damage = grenadeDamage;
                    proj.SpawnReset();
                    OnFiring();
                    return AIJobStatus.Running;
                }

                OnFiring();
                return AIJobStatus.Running;
            }

            return AIJobStatus.Running;
        }

        return AIJobStatus.Success;
    }

    protected override void OnFiring()
    {
        if (onShootParticles)
        {
            onShootParticles.Play();
        }

        shootingAnimationWeight = 1;
        // Restarts the AttackPrimary state on layer 1 from time 0, so each shot replays the full
        // animation.
        animator.Play("AttackPrimary", 1, 0);
        base.OnFiring();
    }

    /// <summary>
    /// Starting a reload puts the reload layer at full weight and cuts the shooting layer.
    /// </summary>
    protected override void OnReloadStarted()
    {
        animator.Play("Reload", 2, 0);
        reloadAnimationWeight = 1;
        shootingAnimationWeight = 0;
        base.OnReloadStarted();
    }

    protected override void OnReloading()
    {
        reloadAnimationWeight = 1;
        shootingAnimationWeight = 0;
        base.OnReloading();
    }

    /// <summary>
    /// The reload layer drops to zero at once, not through a fade.
    /// </summary>
    protected override void OnReloadFinished()
    {
        reloadAnimationWeight = 0;
        shootingAnimationWeight = 0;
        base.OnReloadFinished();
    }
}
