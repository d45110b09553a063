/*
 * A ranged agent that fires a burst of spread-out projectiles on each attack and drives animator
 * layers for shooting (1), reloading (2) and aiming (3). AttackPrimary checks line of sight, the
 * target and ammo, then spawns burstCount pooled projectiles. The ShooterAI reload hooks are
 * overridden to switch the layer weights, and Update blends those weights each frame.
 */
using UnityEngine;
using UnityEngine.AI;
using gardador.AI;

public class RiotShotgun : ShooterAI
{
    public float projectileDamage = 1f;
    public int burstCount = 4;
    [Range(0f, 1f)]
    public float spread = 0.35f;
    public float burstCooldown = 2f;
    public float orientationChangeSpeed = 5f;
    public float changeOrientationThreshold = 0.1f;

    public Transform visualRoot;
    public Transform weaponRoot;
    public Projectile weaponProjectile;
    public ParticleSystem onShootParticles;
    private int curentBurstCount;
    private float burstStartTime;
    private Vector3 lastGoodDirection = new Vector3(0f, 0f, 1f);
    private bool isBursting;
    private float overrideOrientationWeight;
    private Vector3 overrideOrientationDirection;

    private float walkAnimationSpeed = 0.5f;
    public float walkSpeedThreshold = 0.2f;
    public float runSpeedThreshold = 0.6f;
    private float shootingAnimationWeight;
    private float reloadAnimationWeight;
    private float aimingAnimationWeight;

    private float movementSpeed;
    private float originalMovementSpeed;
    
    public override void Start()
    {
        base.Start();

        originalMovementSpeed = currentMovementSpeed;
        overrideOrientationDirection = lastGoodDirection;
    }

    protected override void Update()
    {
        base.Update();

        UpdateOrientations();

        animator.SetLayerWeight(1, shootingAnimationWeight);
        animator.SetLayerWeight(2, reloadAnimationWeight);
        // Decays toward 0 by a deltaTime fraction each frame, so the shooting layer fades out
        // after OnFiring sets it to 1.
        shootingAnimationWeight = Mathf.Lerp(shootingAnimationWeight, 0f, Time.deltaTime);
        animator.SetFloat("MovementSpeed", walkAnimationWeight * walkAnimationSpeed);
    }

    /// <summary>
    /// velocity divided by deltaTime is compared with changeOrientationThreshold. Below that
    /// threshold, lastGoodDirection keeps its previous horizontal value.
    /// </summary>
    void UpdateOrientations()
    {
        Vector3 vel = velocity;
        if ((vel / Time.deltaTime).magnitude > changeOrientationThreshold)
        {
            lastGoodDirection = vel;
            lastGoodDirection.y = 0f;
        }

        animator.SetLayerWeight(3, aimingAnimationWeight);
    }

    /// <summary>
    /// currentAmmo is checked once before the burst and then drops by one per projectile, so a
    /// whole burst fires whenever the count is above 0.
    /// </summary>
    internal override AIJobStatus AttackPrimary(Transform target)
    {
        if (!hasClearShot(target))
            return AIJobStatus.Failure;

        movementSpeed = 0f;
        overrideOrientationWeight = 1f;

        if (!target)
            return AIJobStatus.Failure;

        aimingAnimationWeight = 1f;

        // A fire rate of 0 or less makes the attack report success without firing.
        if (weaponFireRate <= 0f)
            return AIJobStatus.Success;

        if(currentAmmo <= 0)
        {
            Reload();
            return AIJobStatus.Running;
        }

  

        Vector3 d = target.position - this.transform.position;
        float angle = Vector3.Dot(d.normalized, weaponRoot.transform.forward);
       
        for(int i =0; i < burstCount; i++)
        {
            if(weaponRoot)
            {
                currentAmmo--;

                // Each projectile tilts away from forward by independent random offsets of up to
                // spread along right and up. At 0.35, the widest tilt on one axis is about 19
                // degrees.
                Vector3 spawnDirection = (weaponRoot.forward +
                    weaponRoot.right * Random.Range(-spread, spread) +
                    weaponRoot.up * Random.Range(-spread, spread)).normalized;

                Projectile instance = Pool.Instantiate(weaponProjectile);

                instance.transform.position = weaponRoot.position;
                instance.transform.rotation = Quaternion.LookRotation(spawnDirection);
                instance.SpawnReset();
                instance.fwd = weaponRoot.forward;
                instance.netId = Projectile.ENEMY_BULLET_ID;

                // Projectile will disappear after it has traveled `weaponRange` units, i.e. after the given time
                // has passed. Visual timed lifetime must be therefore calculated accordingly.
                instance.damage = projectileDamage;
                // For example, a combined speed of 40 and weaponRange 10 give a travel time of
                // 0.25 s, so a lifetime of 2 yields a lifeScale of 8.
                instance.lifeScale = instance.lifetime / CalculateLifetime(instance.baseSpeed * projectileSpeed, weaponRange);

                instance.GetComponent<Rigidbody>().velocity = spawnDirection * instance.baseSpeed * projectileSpeed;                
            }
        }

        OnFiring();

        return AIJobStatus.Success;
    }

    protected override void OnFiring()
    {
        if(onShootParticles)
        {
            onShootParticles.Play();
        }

        shootingAnimationWeight = 1f;
        animator.Play("AttackPrimary", 1, 0f);
        base.OnFiring();
    }

    /// <summary>
    /// The reload layer restarts from its first frame, and the aiming and shooting layers drop to 0
    /// while reloading.
    /// </summary>
    protected override void OnReloadStarted()
    {
        aimingAnimationWeight = 0f;
        animator.Play("Reload", 2, 0f);
        reloadAnimationWeight = 1f;
        shootingAnimationWeight = 0f;
        base.OnReloadStarted();
    }

    protected override void OnReloading()
    {
        reloadAnimationWeight = 1f;
        shootingAnimationWeight = 0f;
        base.OnReloading();
    }

    protected override void OnReloadFinished()
    {
        reloadAnimationWeight = 0f;
        shootingAnimationWeight = 0f;
        base.OnReloadFinished();
    }
}
