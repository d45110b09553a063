using UnityEngine;

public class Explosion : MonoBehaviour {
    public SoundEffect explosionSound;

    public float splashRadius = 3;

    public float damage = 1;

    public int vfxID = 9;

    public bool disableObjectAfterExplosion = true;

    private float explosionParticleHeight;

    private float explosionDelay;

    private Vector3 explosionPoint;

    public bool explodeOnEnabled;

    public float onEnabledDelay;

    public bool destroyAfterExploded;

    private void OnEnable()
    {
        if (explodeOnEnabled)
        {
            if (onEnabledDelay > 0)
            {
                // A positive delay defers the blast to Update; otherwise it fires at once on
                // enable.
                Explode(transform.position, onEnabledDelay);
            }
            else
            {
                Explode(transform.position);
            }
        }
    }

    public void Explode( Vector3 point )
    {
        // Activated first so a disabled pooled object can still place itself and show the effect.
        gameObject.SetActive( true );
        transform.position = point;

        // Uses the default falloff curve with a 0.35 fire chance, credits no player and reports
        // the source as Unknown.
        Explosion.CalculateExplosion(point, splashRadius, damage, DamageSource.Unknown, "Explosion", null, 0.35f, IgnoreOptions.None);

        if (vfxID > -1 && null != ProjectileHitVFXManager.instance)
        {
            ProjectileHitVFXManager.instance.Get(vfxID, splashRadius, transform.position).gameObject.SetActive(true);
        }

        // Deactivation comes after the effect is requested, so the effect is not cut off.
        if (disableObjectAfterExplosion)
            gameObject.SetActive(false);
        
        if (destroyAfterExploded)
            Object.Destroy(gameObject, 15);
    }

    public void Explode(Vector3 point, float delay)
    {
        // A pending delayed explosion is never rescheduled; later calls are ignored until it
        // fires.
        if (explosionDelay <= 0)
        {
            explosionDelay = delay;
            explosionPoint = point;
        }
    }

    void Update()
    {
        if (explosionDelay > 0)
        {
            explosionDelay -= Time.deltaTime;

            if (explosionDelay <= 0)
            {
                Explode(explosionPoint);
                // Reset after firing so a later Explode call can schedule a new delay.
                explosionDelay = 0;
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, splashRadius);
    }

    /// <summary>
    /// Shared across all explosions to avoid allocating per call; it only ever grows.
    /// </summary>
    static Collider[] colliderBuffer;
    public enum IgnoreOptions { None, IgnoreOwner, IgnoreFriendlyFire, IgnoreEnemyFriendlyFire }

    /// <summary>
    /// Calculates the damage and effects for an explosion following the default explosive damage curve
    /// </summary>
    /// <param name="position">The world position of the center of the explosion</param>
    /// <param name="radius">The distance from the center which the explosion reaches</param>
    /// <param name="damage">The amount of damage the explosion will do at it's center. Damage is affected by the explosion damage curve with distance to center.</param>
    /// <param name="damageSource">The source of the explosion damage to be used for statistics.</param>
    /// <param name="damageSourceId">The identifier used for statistics.</param>
    /// <param name="playerController">The player which will be credited for the kills. Also if ignoring friendly fire it will use the controller to not damage player.</param>
    /// <param name="setOnFireProb">The probability that after the explosion enemies will be on fire.</param>
    public static int CalculateExplosion(Vector3 position, float radius, float damage, DamageSource damageSource, string damageSourceId, 
        PlayerController playerController = null, float setOnFireProb = 0, IgnoreOptions ignoreOptions = IgnoreOptions.None)
    {
        return CalculateExplosion(position, radius, damage, WeaponDatabase.Instance.defaultExplosionDamageCurve, damageSource, damageSourceId, playerController, setOnFireProb, ignoreOptions);
    }

    /// <summary>
    /// Calculates the damage and effects for an explosion following a custom explosive damage curve
    /// </summary>
    /// <param name="position">The world position of the center of the explosion</param>
    /// <param name="radius">The distance from the center which the explosion reaches</param>
    /// <param name="damage">The amount of damage the explosion will do at it's center. Damage is affected by the explosion damage curve with distance to center.</param>
    /// <param name="damageCurve">The animation curve to evaluate the damage. The input time will be the normalized distance from the explosion center to the affected object, i.e. 1.0 is the full explosion radius.</param>
    /// <param name="damageSource">The source of the explosion damage to be used for statistics.</param>
    /// <param name="damageSourceId">The identifier used for statistics.</param>
    /// <param name="playerController">The player which will be credited for the kills. Also if ignoring friendly fire it will use the controller to not damage player.</param>
    /// <param name="setOnFireProb">The probability that after the explosion enemies will be on fire.</param>
    public static int CalculateExplosion(Vector3 position, float radius, float damage, AnimationCurve damageCurve, DamageSource damageSource, string damageSourceId,
        PlayerController playerController = null, float setOnFireProb = 0, IgnoreOptions ignoreOptions = IgnoreOptions.None)
    {
        var weaponDatabase = WeaponDatabase.Instance;

        int layerMask = (int)weaponDatabase.damageLayerMask;
        float squaredRadius = radius * radius;

        if (colliderBuffer == null) colliderBuffer = new Collider[32];
        int size = Physics.OverlapSphereNonAlloc(position, radius, colliderBuffer, layerMask, QueryTriggerInteraction.Collide);
        // A full buffer may mean hits were cut off, so the allocating query is rerun and its array
        // becomes the new, larger buffer.
        if (size == colliderBuffer.Length)
        {
            // possible colliders bigger than the buffer (unlikely),
            // fallback to OverlapSphere method (allocs on each call so we try to avoid it)
            colliderBuffer = Physics.OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.Collide);
            Debug.Log("Resizing explosion collider buffer. (" + size + " => " + colliderBuffer.Length + ")");
            size = colliderBuffer.Length;
        }

        int killedEnemies = 0;

        for (int i = 0; i < size; i++)
        {
            var enemy = colliderBuffer[i].GetComponent<EnemyController>();
            var player = colliderBuffer[i].GetComponent<PlayerController>();
            var destroyable = colliderBuffer[i].GetComponent<iDestroyableObject>();
            var playerShieldDome = colliderBuffer[i].GetComponent<ShieldDome>();

            if (enemy != null || player != null || destroyable != null || playerShieldDome != null)
            {
                // check friendly fire
                if (player != null &&
                    ((ignoreOptions == IgnoreOptions.IgnoreFriendlyFire && playerController) || (ignoreOptions == IgnoreOptions.IgnoreOwner && playerController == player)))
                    continue;
                
                // check enemy friendly fire
                if (enemy != null && (ignoreOptions == IgnoreOptions.IgnoreFriendlyFire || ignoreOptions == IgnoreOptions.IgnoreEnemyFriendlyFire) && (damageSource == DamageSource.Enemy))
                    continue;

                // Distance is measured to the closest bounds point, so large colliders take more
                // damage than their centre alone would give.
                Vector3 damagedPoint = colliderBuffer[i].ClosestPointOnBounds(position);

                // calculate number of objects blocking the shockwave if needed
                int blockingObjects = 0;
                if (weaponDatabase.explosionDamageShieldBlock || weaponDatabase.blockedExplosionDamageReduction > 0)
                {
                    blockingObjects = CoreUtil.CountBlockingObjects(position, damagedPoint, 0.4f);

                    // entirely blocked, do not apply damage
                    if (destroyable == null && blockingObjects == -1) continue;
                }

                // calculate explosion damage following damage curve
                float damageValue = damage;

                if (damageCurve != null)
                {
                    Vector3 difference = (position - damagedPoint);
                    // The factor uses squared horizontal distance over squared radius, e.g. 1.5
                    // units out of radius 3 gives 0.25, not 0.5. Height is ignored.
                    float damageFactor = Mathf.Clamp01((difference.x * difference.x + difference.z * difference.z) / squaredRadius);
                    damageValue = Mathf.Max(0, damageCurve.Evaluate(damageFactor) * damage);
                }

                // if the shockwave has been blocked, reduce damage exponentially for each blocking object
                if (blockingObjects > 0 && weaponDatabase.blockedExplosionDamageReduction > 0)
                {
                    // Each blocker multiplies damage again, e.g. a 0.5 reduction with two blockers
                    // leaves a quarter.
                    damageValue *= Mathf.Pow(1f - weaponDatabase.blockedExplosionDamageReduction, blockingObjects);
                }
                
                if (damageValue <= 0) continue;

                // damage part of splash
                if (null != enemy)
                {
                    // Only the hit that kills counts, so a second collider of the same enemy (its
                    // repulsion trigger) or an enemy already dead is not counted again; the running
                    // count is passed so the handler can react to multi-kills.
                    if (enemy.TakeDamage(damageValue, (enemy.transform.position - position).normalized, playerController, setOnFireProb).dead && playerController)
                    {
                        killedEnemies++;

                        playerController.OnEnemyKilledEvent(enemy, damageSource, damageSourceId, killedEnemies);
                    }
                }
                else if (null != player)
                {
                    player.TakeDamage(damageValue, damageSource, damageSourceId, playerController);
                }
                else if (destroyable != null)
                {
                    destroyable.TakeDamage(damageValue, playerController, damagedPoint, setOnFireProb);
                }
                else if (null != playerShieldDome)
                {
                    playerShieldDome.TakeDamage(damageValue);
                }
            }
        }

        return killedEnemies;
    }
}
