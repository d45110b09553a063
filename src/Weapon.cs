/*
 * Runs one hand-held weapon for a player each frame. It turns the trigger, reload and aim input
 * from HandleInput into shots, ammo or heat use, reload phases, sounds, animations, the laser
 * sight and the ammo ring. Update scales frame time by the player's speed modifier and passes it
 * to UpdateState, which owns the firing and reload state machine and calls FireLoop and Fire to
 * spawn projectiles, cone shots, shield domes or hitscan beams. Update does nothing until Activate
 * has run. Deactivate unbinds the player and returns pooled objects. Stat multipliers come from
 * UpdateStats, and otherWeapon links the two hands so shield state and pairing bonuses cross
 * between them.
 */
using System.Collections.Generic;

using UnityEngine;


using static CoreUtil.Util;

using Random = UnityEngine.Random;

public class Weapon : MonoBehaviour
{
    /// <summary>
    /// Owning player. It is null while the weapon is unequipped, so player-dependent members check
    /// hasPlayer first.
    /// </summary>
    public PlayerController player;
    public GameObject root;
    /// <summary>
    /// Configuration read throughout. Start also writes into it when ammoFired is zero or less.
    /// </summary>
    public WeaponInfo info;
    /// <summary>
    /// Picks the gamepad vibration side and which of the player's indicator rings this weapon
    /// fills: 0 for left, 1 for right.
    /// </summary>
    public bool isLeft;
    /// <summary>
    /// Weapon in the player's other hand. It is read for shield blocking, shield-aware eBola shots
    /// and pairing bonuses in UpdateStats, and Deactivate unlinks it on both sides.
    /// </summary>
    public Weapon otherWeapon;

    /// <summary>
    /// Falls back to the world origin when unequipped, so sounds played at this position still get
    /// a valid point.
    /// </summary>
    public Vector3 playerPosition
    {
        get
        {
            if (!hasPlayer)
            {
                return Vector3.zero;
            }
            return player.transform.position;
        }
    }
    public bool isActive { get; private set; }
    public bool hasPlayer
    {
        get
        {
            return player != null;
        }
    }

    /// <summary>
    /// Stat multipliers. UpdateStats resets each to 1 and rebuilds it from the player's parts and
    /// abilities; the modified... properties and Fire apply them.
    /// </summary>
    public float fireRateMultiplier = 1f;
    public float reloadSpeedMultiplier = 1f;
    public float magazineSizeMultiplier = 1f;
    public float damageMultiplier = 1f;
    public float bulletSpeedMultiplier = 1f;
    public float spreadMultiplier = 1f;
    /// <summary>
    /// Grows by one per shot in the current trigger hold. It raises currentFireRate and spins the
    /// barrel, and decays at fireRateCooldownRate per second once the trigger is up.
    /// </summary>
    private float fireRateModifier;
    /// <summary>
    /// Grows by one per shot in the current hold and drives the currentSpread ramp. It is reset to
    /// zero whenever the trigger is up or a reload runs.
    /// </summary>
    private float spreadModifier;
    public RingMesh infoRing;
    public LaserSight laser;
    private bool startReload;
    /// <summary>
    /// Set by Reload to one shot interval, so a manual internal-magazine reload cannot be
    /// interrupted by the trigger straight away.
    /// </summary>
    private float reloadCooldownTimer;

    private float modifiedFireRate
    {
        get
        {
            return fireRateMultiplier * info.fireRate;
        }
    }
    /// <summary>
    /// Rounded up so any positive multiplier keeps at least one round. Example: clipSize 10 with
    /// multiplier 1.25 gives CeilToInt(12.5) = 13.
    /// </summary>
    private int modifiedClipSize
    {
        get
        {
            return Mathf.CeilToInt(magazineSizeMultiplier * info.clipSize);
        }
    }
    private float modifiedSpread
    {
        get
        {
            return spreadMultiplier * info.spread;
        }
    }
    private float modifiedSpreadChangeRate
    {
        get
        {
            return spreadMultiplier * info.spreadChangeRate;
        }
    }
    private float modifiedMaxSpreadChange
    {
        get
        {
            return spreadMultiplier * info.maxSpreadChange;
        }
    }

    /// <summary>
    /// Base rate plus a bonus that grows with fireRateModifier, capped at the absolute value of
    /// maxFireRateChange and taking that field's sign. Example: modified rate 5, change rate 0.5,
    /// four shots and cap 3 give 5 + min(3, 2) = 7; a cap of -3 gives 3.
    /// </summary>
    private float currentFireRate
    {
        get
        {
            return modifiedFireRate + Mathf.Min(Mathf.Abs(info.maxFireRateChange), fireRateModifier * info.fireRateChangeRate) * Mathf.Sign(info.maxFireRateChange);
        }
    }
    /// <summary>
    /// Same capped ramp as currentFireRate, driven by spreadModifier, with base, rate and cap all
    /// scaled by spreadMultiplier. A negative cap tightens the cone as the hold goes on.
    /// </summary>
    private float currentSpread
    {
        get
        {
            return modifiedSpread + Mathf.Min(Mathf.Abs(modifiedMaxSpreadChange), spreadModifier * modifiedSpreadChangeRate) * Mathf.Sign(modifiedMaxSpreadChange);
        }
    }
    /// <summary>
    /// Charge curves read chargeState and Ammo curves read clipState. Every other change type,
    /// including Time and Distance, returns flat info.damage. damageMultiplier is not applied here;
    /// Fire hands it to projectiles.
    /// </summary>
    private float currentDamage
    {
        get
        {
            if (info == null)
            {
                return 0f;
            }

            switch (info.damageChangeType)
            {
                case DamageChangeType.Charge:
                    return info.damageCurve.Evaluate(chargeState);
                case DamageChangeType.Ammo:
                    return info.damageCurve.Evaluate(clipState);

                default:
                    return info.damage;
            }
        }
    }

    /// <summary>
    /// Ammo is not stored: it is the clip size minus heat, truncated to int, so magazine and energy
    /// weapons share one counter. Setting it writes heat back; for example, ammo = 13 on a 13-round
    /// clip sets heat to 0.
    /// </summary>
    public int ammo
    {
        get
        {
            return (int)(modifiedClipSize - heat);
        }
        private set
        {
            heat = modifiedClipSize - value;
        }
    }
    public float heat { get; private set; }
    /// <summary>
    /// Used fraction of the clip: 0 when full, 1 when empty.
    /// </summary>
    public float clipState
    {
        get
        {
            return heat / modifiedClipSize;
        }
    }
    /// <summary>
    /// Seconds until the next shot or burst step may happen. UpdateState counts it down and sets it
    /// from currentFireRate or ammoInterval after firing.
    /// </summary>
    public float timer { get; private set; }

    private ReloadState reloadState;
    /// <summary>
    /// Seconds left in the current magazine reload phase. Energy clips drain heat instead and leave
    /// it alone.
    /// </summary>
    public float reloadTimer { get; private set; }
    /// <summary>
    /// True during any of the prereload, reload or postreload phases.
    /// </summary>
    public bool isReloading
    {
        get
        {
            return reloadState != ReloadState.NotReloading;
        }
    }

    private float reloadSpeedModifier
    {
        get
        {
            return reloadSpeedMultiplier;
        }
    }

    /// <summary>
    /// True only with a positive penalty, the trigger held and no reload running; the same holds
    /// for the turning penalty below.
    /// </summary>
    public bool movementPenaltyActive
    {
        get
        {
            return info.movementSpeedPenalty > 0f && triggerDown && !isReloading;
        }
    }
    public bool turningPenaltyActive
    {
        get
        {
            return info.turningSpeedPenalty > 0f && triggerDown && !isReloading;
        }
    }
    /// <summary>
    /// Player speed factor applied to this weapon's frame time in Update, so a slowed player also
    /// fires, charges and reloads slower. It is 1 without a player.
    /// </summary>
    private float speedModifier
    {
        get
        {
            if (!hasPlayer)
            {
                return 1f;
            }

            return player.speedModifier;
        }
    }

    /// <summary>
    /// Seconds the trigger has been held on a chargeable weapon. It grows without a cap while held
    /// and decays at chargeCooldownRate after release.
    /// </summary>
    public float charge { get; private set; }
    /// <summary>
    /// Charge as a fraction of maxCharge, not clamped here, so a long hold can exceed 1. A
    /// maxCharge of zero or less yields 0 so it is never divided by.
    /// </summary>
    private float chargeState
    {
        get
        {
            if (info.maxCharge <= 0f)
            {
                return 0f;
            }

            return charge / info.maxCharge;
        }
    }


    public int counter { get; private set; }
    /// <summary>
    /// Shots still owed in the current burst or attack animation. While it is nonzero, UpdateState
    /// advances that sequence and skips the normal trigger path.
    /// </summary>
    private int firing;

    /// <summary>
    /// Aim yaw in degrees from the last HandleInput call, or from the transform during an attack
    /// animation. Firing effects use it directly as their rotation.
    /// </summary>
    private float spawnAngle;
    /// <summary>
    /// Optional origin for laser casts; Activate looks one up for the Railgun.
    /// </summary>
    public Transform raycastRoot;
    public ParticleSystem[] particleSystems;

    public bool isFiring
    {
        get
        {
            return firing > 0;
        }
    }
    public bool triggerDown { get; private set; }
    public bool triggerActive { get; private set; }

    private bool isAnimationPlaying
    {
        get
        {
            return null != anim && anim.isPlaying;
        }
    }
    /// <summary>
    /// Only matters when the config asks to wait for animations. Then any playing clip on the
    /// parent Animation blocks firing, charging and the laser sight.
    /// </summary>
    private bool preventFiring
    {
        get
        {
            return info.preventFiringWhenAnimationIsPlaying && isAnimationPlaying;
        }
    }

    /// <summary>
    /// Negated aim, used by Fire and the shield knockback cone when building XZ directions from cos
    /// and sin.
    /// </summary>
    private float angle
    {
        get
        {
            return -spawnAngle;
        }
    }

    /// <summary>
    /// Per-weapon random source seeded from Unity's global generator, used for random and mixed
    /// spread offsets.
    /// </summary>
    private System.Random rand;
    private float lastTime;
    private Animation anim_;
    /// <summary>
    /// Looked up on this object or a parent at first use and cached once found.
    /// </summary>
    public Animation anim
    {
        get
        {
            return anim_ ?? (anim_ = GetComponentInParent<Animation>());
        }
    }
    private WeaponObject weaponObject_;
    /// <summary>
    /// Cached lookup of the WeaponObject on root, used for barrel spin.
    /// </summary>
    public WeaponObject weaponObject
    {
        get
        {
            return weaponObject_ ?? (weaponObject_ = root.GetComponent<WeaponObject>());
        }
    }
    private float eBolaEmissionRate;
    private GameObject eBolaChargeEffect;
    private float laserEmissionRate;
    private ParticleSystem chargeParticle;
    private ParticleSystem[] chargeParticles;

    private AudioSource audioSource_;
    /// <summary>
    /// Created on first access by adding an AudioSource to this object. It carries the start, loop
    /// and end fire sounds.
    /// </summary>
    public AudioSource audioSource
    {
        get
        {
            if (null == audioSource_)
            {
                audioSource_ = gameObject.AddComponent<AudioSource>();
            }
            return audioSource_;
        }
    }
    /// <summary>
    /// A weapon with a loop clip uses the start, loop and end sequence in UpdateState instead of a
    /// one-shot sound per OnFire.
    /// </summary>
    private bool loopingFireSound
    {
        get
        {
            return info.fireLoopSound != null && info.fireLoopSound.hasClip;
        }
    }
    /// <summary>
    /// Whether that sequence is running, so the end sound plays exactly once on release.
    /// </summary>
    private bool fireSoundLooping;
    /// <summary>
    /// Energy reload sound handle. The sound is restarted only when it has stopped or a different
    /// clip is playing.
    /// </summary>
    private AudioSource reloadAudioSource;

    /// <summary>
    /// Latest Hellwhip projectile, linked to the next one fired so they form a chain. It is cleared
    /// when the trigger is released or a reload runs.
    /// </summary>
    private Projectile prevProjectile;

    /// <summary>
    /// Live shield dome while a shield is raised. Fire creates it; release, reload start or
    /// deactivation returns it to the pool.
    /// </summary>
    private GameObject activeGameObject;
    public bool isShieldActive
    {
        get
        {
            return info.effect == Effect.Shield && activeGameObject != null;
        }
    }
    /// <summary>
    /// First Shield-tagged collider under root. Activate and Deactivate toggle it, and eBola shots
    /// from the other hand receive it so they can ignore it.
    /// </summary>
    private Collider shieldCollider;

    /// <summary>
    /// While positive, ConsumeAmmo does nothing. It counts down every frame the game runs, even
    /// while the weapon is inactive.
    /// </summary>
    public float freeAmmoTimer;
    private bool freeAmmo
    {
        get
        {
            return freeAmmoTimer > 0f;
        }
    }

    /// <summary>
    /// One hit buffer shared by every weapon and created lazily. Each cast overwrites it, so hits
    /// are copied into LaserHitInfo before damage is dealt; a cast reports at most 32 hits.
    /// </summary>
    private static RaycastHit[] hitBuffer;

    /// <summary>
    /// Only shield weapons need setup: it caches the first Shield-tagged collider under root. It
    /// must run before Activate for that collider to be toggled.
    /// </summary>
    public void Initialize()
    {
        if (info.effect == Effect.Shield)
        {
            Collider[] cols = root.GetComponentsInChildren<Collider>();
            foreach (Collider c in cols)
            {
                if (c.tag == "Shield")
                {
                    shieldCollider = c;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Forces at least one projectile per shot, because burst stepping and spread spacing count
    /// down from or divide by ammoFired.
    /// </summary>
    private void Start()
    {
        if (info.ammoFired <= 0)
        {
            info.ammoFired = 1;
        }

        rand = new System.Random(Random.Range(0, 100000));
    }

    private void Update()
    {
        // While a game exists but is not running, the weapon freezes entirely, free-ammo time
        // included.
        if (Singleton<Game>.Exists && !Game.isRunning)
        {
            return;
        }

        if (freeAmmoTimer > 0f)
        {
            freeAmmoTimer -= Time.deltaTime;
        }
        if (!isActive)
        {
            return;
        }

        if (info.effect == Effect.eBola)
        {
            eBolaCharge();
        }

        // Aligns the weapon to the torso yaw, offset by 90 degrees. This is skipped while
        // reloading and for shields so their animations keep their own facing.
        if (hasPlayer && !isReloading && info.effect != Effect.Shield)
        {
            transform.rotation = Quaternion.Euler(0f, player.torsoRotation - 90f, 0f);
        }

        // The ring update comes after the state update so it shows this frame's ammo, heat, charge
        // or reload progress.
        UpdateState(Time.deltaTime * speedModifier);
        UpdateInfoRing();
    }

    /// <summary>
    /// Chooses one fill value per mode. During a reload, energy shows remaining heat in a reddish
    /// tint, magazines show the reload time elapsed, and internal magazines show rounds loaded.
    /// Otherwise a chargeable weapon may show charge, energy shows heat, and other clips show ammo
    /// left.
    /// </summary>
    protected virtual void UpdateInfoRing()
    {
        if (infoRing != null)
        {
            infoRing.color = Color.white;
            if (isReloading)
            {
                if (info.clipType == ClipType.Energy)
                {
                    infoRing.fillAmount = Mathf.Min(1f, heat / modifiedClipSize);
                    infoRing.color = new Color(1f, 0.5f, 0.5f);
                }
                else if (info.clipType == ClipType.Magazine)
                {
                    infoRing.fillAmount = 1f - (reloadTimer / info.reloadTime);
                }
                else if (info.clipType == ClipType.InternalMagazine)
                {
                    infoRing.fillAmount = ammo / (float)modifiedClipSize;
                }
            }
            else if (info.fireType == FireType.Chargeable && info.displayChargeOnAmmoRing)
            {
                infoRing.fillAmount = Mathf.Clamp01(charge / info.maxCharge);
            }
            else if (info.clipType == ClipType.Energy)
            {
                infoRing.fillAmount = Mathf.Min(1f, heat / modifiedClipSize);
            }
            else
            {
                infoRing.fillAmount = ammo / (float)modifiedClipSize;
            }

            infoRing.gap = info.ammoRingGap;
            // A positive gap switches to one segment per round. details is 16 divided by the clip
            // size, truncated: 4 for a 4-round clip, 0 for 30 rounds.
            infoRing.gapType = info.ammoRingGap > 0f ? RingMeshGenerator.GapType.RectGap : RingMeshGenerator.GapType.Normal;
            infoRing.segments = info.ammoRingGap > 0f ? modifiedClipSize : 16;
            infoRing.details = (int)(16f / modifiedClipSize);
        }
    }

    /// <summary>
    /// Uniform offset across the full spread width; currentSpread 10 gives a value in [-5, 5).
    /// </summary>
    private float GetRandomSpreadAngle()
    {
        return currentSpread * ((float)rand.NextDouble() - 0.5f);
    }

    /// <summary>
    /// Returns colliders within range. With a positive spread, only players and enemies whose
    /// bearing lies within half the spread of ang are kept; spread 90 keeps targets up to 45
    /// degrees either side. Spread zero returns the sphere unfiltered.
    /// </summary>
    private List<Collider> GetNearColliders(float range, float spread = 0f, float ang = 0f)
    {
        List<Collider> cols = new List<Collider>(Physics.OverlapSphere(transform.position, range));
        if (spread > 0f)
        {
            for (int i = 0; i < cols.Count; i++)
            {
                Collider c = cols[i];
                if (c.gameObject.GetComponent<PlayerController>() == null && c.gameObject.GetComponent<EnemyController>() == null)
                {
                    // Removing shifts the next item into slot i, so the index steps back to test
                    // it.
                    cols.RemoveAt(i);
                    i--;
                }
                else
                {
                    Vector3 vec = c.transform.position - transform.position;
                    // Bearing uses Atan2(z, x), the same XZ convention as angle, and DeltaAngle
                    // wraps the difference into -180..180.
                    if (Mathf.Abs(Mathf.DeltaAngle(Mathf.Atan2(vec.z, vec.x) * Mathf.Rad2Deg, ang)) > spread * 0.5f)
                    {
                        cols.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        return cols;
    }

    /// <summary>
    /// Spawns one shot. Melee raises a shield dome, Laser casts a beam that can bounce off shields,
    /// eBola spawns a mirrored pair, Cryo spawns a cone, and the rest spawn a pooled projectile.
    /// The offset ang only steers that last kind. The Shoot animation ends every path except a
    /// missing projectile prefab.
    /// </summary>
    private void Fire(float ang)
    {
        if (info.attackType == AttackType.Melee)
        {
            // The dome is raised once per hold; UpdateState drops it on release.
            if (info.effect == Effect.Shield && activeGameObject == null)
            {
                SampleAnimation("ShootEnd", 0.13f);
                if (info.fireSound != null)
                {
                    AudioCore.Play(info.fireSound, playerPosition);
                }
                activeGameObject = Pool.Instantiate(info.projectilePrefab);
                // Parented without keeping world position, so the dome sits at the weapon's origin
                // and follows it.
                activeGameObject.transform.SetParent(transform, false);
            }
        }
        else if (info.attackType == AttackType.Laser)
        {
            // Default origin lies along the aim axis by weaponRadius minus 0.2 units; a
            // raycastRoot replaces it.
            Vector3 pos = transform.position + transform.right * -0.2f + transform.right * info.weaponRadius;

            if (raycastRoot)
            {
                pos = raycastRoot.transform.position;
            }

            Vector3 dir = transform.right;
            float range = info.range;

            // The constant is inverted, so casts hit every layer except the ones it lists.
            int layerMask = 4356;
            layerMask = ~layerMask;
            // True only for the first segment, so the shooter cannot hit themselves until the beam
            // has bounced.
            bool first = true;

            int ricoshetCount = 0;
            int kills = 0;

            // Each pass casts one segment, damages what it crossed and draws it. It then stops, or
            // reflects off a shield and continues with the range left.
            while (true)
            {
                Ray ray = new Ray(pos, dir);
                int hitCount;
                if (hitBuffer == null)
                {
                    hitBuffer = new RaycastHit[32];
                }
                // A positive weaponRadius turns the beam into a sphere cast of that radius.
                if (info.weaponRadius > 0f)
                {
                    hitCount = Physics.SphereCastNonAlloc(ray, info.weaponRadius, hitBuffer, range, layerMask);
                }
                else
                {
                    hitCount = Physics.RaycastNonAlloc(ray, hitBuffer, range, layerMask);
                }
                RaycastHit[] hits = hitBuffer;
                Vector3 end = pos + dir * range;
                // dist holds a squared distance, starting at range squared, so it compares
                // directly with sqrMagnitude.
                float dist = (pos - end).sqrMagnitude;
                Vector3 normal = Vector3.zero;
                bool bounce = false;
                for (int i = 0; i < hitCount; i++)
                {
                    EnemyController ec = hits[i].collider.GetComponent<EnemyController>();
                    PlayerController pc = hits[i].collider.GetComponent<PlayerController>();
                    iDestroyableObject idc = hits[i].collider.GetComponent<iDestroyableObject>();
                    Projectile pj = hits[i].collider.GetComponent<Projectile>();
                    // Only solid colliders or Shield-tagged triggers that are not a target type
                    // can stop the beam. The nearest one sets the segment end, pulled back by
                    // weaponRadius, and a Shield tag there makes the beam bounce.
                    if (!hits[i].collider.isTrigger || hits[i].collider.tag == "Shield")
                    {
                        if (ec == null && pc == null && idc == null && pj == null)
                        {
                            float dist2 = (hits[i].point - pos).sqrMagnitude;
                            if (dist2 < dist)
                            {
                                dist = dist2;
                                end = pos + dir * (Mathf.Sqrt(dist2) - info.weaponRadius);
                                bounce = hits[i].collider.tag == "Shield";
                                normal = hits[i].normal;
                                if (hits[i].collider.tag == "Shield")
                                {
                                    HitVFX(hits[i].point, hits[i].normal, info.shieldHitEffectID);
                                }
                            }
                        }
                    }
                }
                // Targets count only when nearer than the stop, so a wall protects what lies
                // behind it. Damage follows cast order, not distance.
                List<LaserHitInfo> validHits = new List<LaserHitInfo>();
                for (int i = 0; i < hitCount; i++)
                {
                    if (null != hits[i].collider.GetComponent<EnemyController>() || null != hits[i].collider.GetComponent<PlayerController>() || hits[i].collider.GetComponent<iDestroyableObject>() != null || null != hits[i].collider.GetComponent<Projectile>())
                    {
                        if ((hits[i].point - pos).sqrMagnitude < dist)
                        {
                            validHits.Add(new LaserHitInfo(hits[i]));
                        }
                    }
                }
                for (int i = 0; i < validHits.Count; i++)
                {
                    EnemyController ec = validHits[i].gameObject.GetComponent<EnemyController>();
                    if (null != ec)
                    {
                        // Kills are counted across every bounce of this shot and reported with the
                        // ricochet count. From the tenth Railgun kill on, each further kill sends
                        // an achievement event.
                        if (ec.TakeDamage(currentDamage, validHits[i].normal, player).dead)
                        {
                            kills++;
                            if (info.id == "Railgun" && kills >= 10)
                            {
                                CoreUtil.Events.SendAchievementUnlocked("Trans_organ_Express");
                            }
                            player.OnEnemyKilledEvent(ec, DamageSource.PlayerWeapon, info.id, kills, ricoshetCount);
                            switch (ec.buildType)
                            {
                                // When gore is not set to normal, continue skips only the flesh
                                // effect for this hit; the kill has already been reported.
                                case EnemyController.EnemyBuildType.Human:
                                    if (Settings.current.goreType != GoreType.Normal)
                                    {
                                        continue;
                                    }
                                    HitVFX(validHits[i].point, validHits[i].normal, info.fleshHitEffectID);
                                    break;
                                case EnemyController.EnemyBuildType.Robot:
                                    HitVFX(validHits[i].point, validHits[i].normal, info.metalHitEffectID);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        PlayerController pc = validHits[i].gameObject.GetComponent<PlayerController>();
                        if (null != pc)
                        {
                            // After a bounce the shooter can be hit too, and the damage is then
                            // tagged as SelfWeapon.
                            if (!first || pc != player)
                            {
                                HitVFX(validHits[i].point, validHits[i].normal, info.metalHitEffectID);
                                pc.TakeDamage(currentDamage, pc == player ? DamageSource.SelfWeapon : DamageSource.PlayerWeapon, info.id, player);
                            }
                        }
                        else
                        {
                            iDestroyableObject dh = validHits[i].gameObject.GetComponent<iDestroyableObject>();
                            if (dh != null)
                            {
                                HitVFX(validHits[i].point, validHits[i].normal, info.wallHitEffectID);
                                dh.TakeDamage(currentDamage, player, validHits[i].point, 0f);
                            }
                            else
                            {
                                // Crossed projectiles are told they were hit but receive no damage
                                // value.
                                Projectile pj = validHits[i].gameObject.GetComponent<Projectile>();
                                if (null != pj)
                                {
                                    pj.HitByWeapon();
                                }
                                else
                                {
                                    SewerTurretEnemy sewerTurret = validHits[i].gameObject.GetComponent<SewerTurretEnemy>();
                                    if (null != sewerTurret)
                                    {
                                        sewerTurret.TakeDamage(currentDamage, validHits[i].normal, player);
                                        HitVFX(validHits[i].point, validHits[i].normal, info.metalHitEffectID);
                                    }
                                    else
                                    {
                                        HitVFX(validHits[i].point, validHits[i].normal, info.wallHitEffectID);
                                    }
                                }
                            }
                        }
                    }
                }

                // One pooled trace per segment, from the segment start to the clipped end.
                GameObject lt = Pool.Instantiate(info.projectilePrefab);
                LaserTrace laser = lt.GetComponent<LaserTrace>();
                laser.SetStart(pos);
                laser.SetEnd(end);

                // Stops unless the segment ended on a shield; a ricochetLimit of -1 means
                // unlimited. Example: limit 2 draws segments 0, 1 and 2 and then breaks.
                if (!bounce || (info.ricochetLimit != -1 && ricoshetCount >= info.ricochetLimit))
                {
                    break;
                }
                else
                {
                    // The next segment gets only the range left after reaching the bounce point;
                    // range 20 with a hit at 8 leaves 12.
                    range -= Mathf.Sqrt(dist);
                    if (range <= 0f)
                    {
                        break;
                    }
                    pos = end;
                    dir = Vector3.Reflect(dir, normal);
                    // Flattening keeps the reflected beam on the horizontal play plane.
                    dir.y = 0f;
                    first = false;
                    ricoshetCount++;
                }
            }
        }
        else if (info.effect == Effect.eBola)
        {
            // Two projectiles are mirrored about the aim. Their half-angle grows with charge up to
            // maxSpreadChange, using the unscaled info values rather than spreadMultiplier.
            GameObject obj1 = Pool.Instantiate(info.projectilePrefab);
            obj1.transform.position = transform.position;
            Projectile p1 = obj1.GetComponent<Projectile>();

            GameObject obj2 = Pool.Instantiate(info.projectilePrefab);
            obj2.transform.position = transform.position;
            Projectile p2 = obj2.GetComponent<Projectile>();

            p1.info = info;
            p1.playerController = player;
            p1.weapon = this;
            p2.info = info;
            p2.playerController = player;
            p2.weapon = this;

            p1.pair = p2;

            // When the other hand's shield is raised, both projectiles receive its collider to
            // pass through.
            if (null != otherWeapon && otherWeapon.isShieldActive)
            {
                p1.ignoreShield = p2.ignoreShield = otherWeapon.shieldCollider;
            }

            float s = info.spread + Mathf.Min(Mathf.Abs(info.maxSpreadChange), charge * info.spreadChangeRate) * Mathf.Sign(info.maxSpreadChange);
            float deg = (angle + s) * Mathf.Deg2Rad;
            p1.GetComponent<Rigidbody>().velocity = new Vector3(Mathf.Cos(deg), 0f, Mathf.Sin(deg)) * p1.baseSpeed;
            deg = (angle - s) * Mathf.Deg2Rad;
            p2.GetComponent<Rigidbody>().velocity = new Vector3(Mathf.Cos(deg), 0f, Mathf.Sin(deg)) * p2.baseSpeed;
            p1.SpawnReset();
            p2.SpawnReset();
        }
        else if (info.effect == Effect.Cryo)
        {
            // The cone uses range, radius and the unscaled spread as its size, and points along
            // spawnAngle.
            ConeProjectile p = Pool.Instantiate(info.projectilePrefab).GetComponent<ConeProjectile>();
            p.transform.position = transform.position;
            p.angle = -angle;
            p.damage = currentDamage;
            p.weaponInfo = info;
            p.playerController = player;
            p.range = info.range;
            p.radiusSize = info.weaponRadius;
            p.coneSize = info.spread;
        }
        else
        {
            // A missing prefab is logged and the method returns before the Shoot animation.
            if (info.projectilePrefab == null)
            {
                Debug.Log("Missing projectile: " + name);
                return;
            }
            Projectile p = Pool.Instantiate(info.projectilePrefab).GetComponent<Projectile>();
            p.transform.position = transform.position;
            // Rotation is spawnAngle minus the offset, while velocity is built from the same sum
            // with cos and sin on the XZ plane.
            p.rotation = -(angle + ang);
            p.damage = currentDamage;
            p.info = info;
            p.playerController = player;
            p.weapon = this;
            p.metalHitEffectID = info.metalHitEffectID;
            p.fleshHitEffectID = info.fleshHitEffectID;
            p.wallHitEffectID = info.wallHitEffectID;
            p.shieldHitEffectID = info.shieldHitEffectID;
            p.damageMultiplier = damageMultiplier;
            // Explosive weapons add the player's explosion damage and radius multipliers on top of
            // the weapon's damageMultiplier.
            if (hasPlayer && info.weaponType == WeaponType.Explosion)
            {
                p.damageMultiplier *= player.explosionDamageMultiplier;
                p.splashRadiusMultiplier *= player.explosionRadiusMultiplier;
            }
            float deg = (angle + ang) * Mathf.Deg2Rad;
            // Speed is the prefab's base speed times bulletSpeedMultiplier, plus the prefab's own
            // upward velocity.
            p.GetComponent<Rigidbody>().velocity = new Vector3(Mathf.Cos(deg), 0f, Mathf.Sin(deg)) * p.baseSpeed * bulletSpeedMultiplier + Vector3.up * p.upVelocity;

            // Each new Hellwhip projectile is linked to the previous one: the old one stops being
            // latest and points forward, and the new one points back.
            if (info.effect == Effect.Hellwhip)
            {
                if (prevProjectile != null)
                {
                    prevProjectile.latest = false;
                    prevProjectile.pair = p;
                    p.prev = prevProjectile;
                }

                prevProjectile = p;
                p.latest = true;
            }

            p.SpawnReset();
        }
        PlayAnimation("Shoot", info.firingAnimationSpeed);
    }

    /// <summary>
    /// Clears charge, timers, reload phase, burst progress and heat, which refills ammo through the
    /// heat-based ammo property. Stat multipliers, the dome and trigger flags are left alone.
    /// </summary>
    public void ResetState()
    {
        charge = 0f;
        timer = 0f;
        reloadState = ReloadState.NotReloading;
        reloadTimer = 0f;
        startReload = false;
        firing = 0;
        heat = 0f;
        prevProjectile = null;
    }

    /// <summary>
    /// Runs once per active frame with speed-scaled time. Automatic reloads start first, then the
    /// Hellwhip chain may close. Next, either the running burst or animation advances, or sounds,
    /// reload progress, charging and new shots are handled. Shield release, modifier decay, sight
    /// easing and barrel spin come last.
    /// </summary>
    private void UpdateState(float delta)
    {
        // An active trigger on an empty non-energy weapon outside any sequence starts a reload
        // instead of firing.
        if (!isReloading && triggerActive && info.clipType != ClipType.Energy && ammo <= 0 && firing == 0)
        {
            StartReload();
        }

        if (startReload && !isReloading && timer <= 0)
        {
            StartReload();
        }

        if (reloadCooldownTimer > 0)
        {
            // Counts down with unscaled frame time, unlike the speed-scaled timers here.
            reloadCooldownTimer -= Time.deltaTime;
        }

        if (info.effect == Effect.Hellwhip)
        {
            // Releasing or reloading ends the chain: the last link gets a large lifeScale and is
            // forgotten, so the next shot starts a new chain.
            if ((!triggerDown || isReloading) && prevProjectile != null)
            {
                prevProjectile.lifeScale = 100f;
                prevProjectile = null;
            }
        }

        if (firing > 0)
        {
            if (!string.IsNullOrEmpty(info.attackAnimation))
            {
                // firing starts at the keyframe count plus 1, so Length - firing + 1 walks from
                // keyframe 0 upward. With 3 keyframes, firing 4, 3 and 2 read keyframes 0, 1 and
                // 2, each firing once the clip time passes it.
                if (firing > 1 && info.attackKeyframes[info.attackKeyframes.Length - firing + 1] < anim[info.attackAnimation].time)
                {
                    // During the animation the aim comes from the weapon's current yaw, not from
                    // input.
                    spawnAngle = transform.eulerAngles.y - 180f;

                    Fire(0f);
                    OnFire();

                    firing--;
                }
                // The sequence ends with the clip. Ammo was consumed once when it started, so an
                // empty clip may reload here.
                if (!anim.isPlaying)
                {
                    firing = 0;
                    if (ammo <= 0 && info.reloadEmptyClip)
                    {
                        Reload();
                    }
                }
            }
            else
            {
                if (timer > 0f)
                {
                    timer -= delta;
                }

                if (timer <= 0f)
                {
                    // FireLoop receives the step index ammoFired - firing, so Even and Mixed
                    // spread place each step in its own slot. With ammoFired 3, step 0 fires in
                    // the trigger path and these calls fire steps 1 and 2.
                    FireLoop(info.ammoFired - firing);

                    // The step index here is at least 1, so effects repeat on later steps only
                    // when playEffectsOnlyInFirstBurst is off.
                    if (info.ammoFired - firing == 0 || !info.playEffectsOnlyInFirstBurst)
                    {
                        OnFire();
                    }

                    spreadModifier++;
                    timer = info.ammoInterval;
                    firing--;

                    // After the last step, the weapon waits a full fire-rate interval, clears
                    // charge and may start a reload.
                    if (firing == 0)
                    {
                        timer = 1f / currentFireRate;
                        charge = 0f;
                        CheckReload();
                    }
                }
            }
        }
        else
        {
            // The start clip plays once when firing begins, the loop clip restarts whenever the
            // source falls silent, and the end clip plays once on release or reload.
            if (loopingFireSound)
            {
                if (triggerActive && !isReloading)
                {
                    if (!fireSoundLooping)
                    {
                        fireSoundLooping = true;
                        AudioCore.Play(audioSource, info.fireSound);
                    }
                    else if (!audioSource.isPlaying)
                    {
                        AudioCore.Play(audioSource, info.fireLoopSound);
                    }
                }
                else if (fireSoundLooping)
                {
                    fireSoundLooping = false;
                    AudioCore.Play(audioSource, info.fireEndSound);
                }
            }

            if (isReloading)
            {
                // Separate checks let a reload that finishes this frame continue straight into
                // charging and firing in the same frame.
                UpdateReload(delta);
            }
            if (!isReloading)
            {
                if (timer > 0f)
                {
                    timer -= delta;
                }
                // Charging needs ammo and an expired shot timer.
                if (info.fireType == FireType.Chargeable && ammo > 0 && timer <= 0f)
                {
                    if (triggerDown && !preventFiring)
                    {
                        charge += delta;
                        if (info.effect == Effect.eBola && null != laser)
                        {
                            // eBola shows charge by opening the sight in proportion to it, clamped
                            // either way to half of maxSpreadChange plus spreadChangeRate.
                            laser.angle = Mathf.Clamp(charge * info.maxSpreadChange * 0.5f, -(info.maxSpreadChange + info.spreadChangeRate) * 0.5f, (info.maxSpreadChange + info.spreadChangeRate) * 0.5f);
                        }
                        else if (info.displayChargeOnSight && null != laser)
                        {
                            // Other weapons can narrow the sight from laserMaxAngle toward zero as
                            // charge nears maxCharge, smoothed by a frame-time lerp.
                            laser.angle = Mathf.Lerp(laser.angle, (1f - charge / info.maxCharge) * info.laserMaxAngle, Time.deltaTime * 10f);
                            laserCharge();
                        }

                        // Full charge fires at once without waiting for release, and the charge
                        // particles stop.
                        if (info.fireWhenChargeIsFull && charge >= info.maxCharge)
                        {
                            triggerActive = true;
                            if (chargeParticles != null)
                            {
                                foreach (ParticleSystem ps in chargeParticles)
                                {
                                    if (ps)
                                    {
                                        ps.Stop();
                                    }
                                }
                            }
                        }
                    }
                    else if (charge > 0f)
                    {
                        // After release the charge drains rather than resetting, clamped to
                        // 0..maxCharge. Fire-on-release weapons arm on the first draining frame.
                        charge = Mathf.Clamp(charge - delta * info.chargeCooldownRate, 0f, info.maxCharge);
                        laserCharge();
                        if (info.fireWhenTriggerIsReleased)
                        {
                            triggerActive = true;
                        }
                    }
                }

                // Firing starts in one of three ways. An attack animation consumes one ammo and
                // fires on keyframes. A timed burst fires step 0 now and the rest every
                // ammoInterval. Otherwise one volley fires, followed by the fire-rate wait.
                if (triggerActive && !preventFiring)
                {
                    if (timer <= 0f)
                    {
                        if (!string.IsNullOrEmpty(info.attackAnimation))
                        {
                            firing = info.attackKeyframes.Length + 1;
                            ConsumeAmmo();
                            triggerActive = false;
                            anim.Play(info.attackAnimation);
                        }
                        else if (info.ammoFired > 1 && info.ammoInterval > 0f)
                        {
                            FireLoop(0);
                            OnFire();

                            // The firing branch above handles the remaining steps; the whole burst
                            // consumes ammo only once.
                            firing = info.ammoFired - 1;
                            timer = info.ammoInterval;
                            fireRateModifier++;
                            spreadModifier++;
                            triggerActive = false;
                            charge = 0f;
                            ConsumeAmmo();
                        }
                        else
                        {
                            FireLoop(0);
                            OnFire();

                            // The wait uses the rate from before this shot's fireRateModifier
                            // increment.
                            timer = 1f / currentFireRate;
                            fireRateModifier++;
                            spreadModifier++;
                            triggerActive = false;
                            charge = 0f;
                            ConsumeAmmo();
                            CheckReload();
                        }
                    }
                }
                else
                {
                    // Energy weapons shed heat at cooldownRate per second whenever no shot is
                    // armed.
                    if (info.clipType == ClipType.Energy && heat > 0)
                    {
                        heat -= info.cooldownRate * delta;
                    }
                }

                // Weapons that hide the sight while firing refresh it here, since its visibility
                // depends on timer.
                if (info.hideLaserWhenFiring)
                {
                    UpdateLaserState();
                }
            }
        }

        if (info.effect == Effect.Shield && activeGameObject != null)
        {
            // Releasing a raised shield lowers it and pools the dome. With positive knockback, it
            // also damages every enemy in the front cone within range and pushes survivors away
            // from the player.
            if (!triggerDown)
            {
                SampleAnimation("PullUp", 1f);
                activeGameObject.transform.SetParent(null, false);
                Pool.Destroy(activeGameObject);
                activeGameObject = null;

                if (info.knockback > 0f)
                {
                    foreach (Collider col in GetNearColliders(info.range, info.spread, angle))
                    {
                        EnemyController ec = col.GetComponent<EnemyController>();
                        if (null != ec)
                        {
                            if (!ec.TakeDamage(currentDamage, transform.forward, player).dead)
                            {
                                ec.Push((ec.transform.position - player.transform.position).normalized * info.knockback);
                            }
                        }
                    }
                }
            }
            else
            {
                // While held, the dome's colour follows clipState, the used fraction of the clip.
                activeGameObject.GetComponent<ShieldDome>().SetColorState(clipState);
            }
        }

        // With the trigger up or during a reload, the fire-rate ramp decays if a cooldown rate is
        // set and resets at once otherwise; spread always resets at once.
        if (isReloading || !triggerDown)
        {
            if (info.fireRateCooldownRate > 0f && fireRateModifier > 0f)
            {
                fireRateModifier = Mathf.Max(fireRateModifier - delta * info.fireRateCooldownRate, 0f);
            }
            else
            {
                fireRateModifier = 0f;
            }
            spreadModifier = 0f;
            if (null != laser)
            {
                if (info.displayChargeOnSight)
                {
                    laser.angle = Mathf.Lerp(laser.angle, (1f - charge / info.maxCharge) * info.laserMaxAngle, Time.deltaTime * 10f);
                }
                else
                {
                    // Without charge display, the sight eases back to zero width.
                    laser.angle = Mathf.Lerp(laser.angle, 0f, Time.deltaTime * 30f);
                }
            }
        }
        // Spin is proportional to fireRateModifier, so the barrel spins up under sustained fire
        // and winds down as the modifier decays.
        if (info.barrelSpin > 0f && weaponObject && weaponObject.barrelRoot)
        {
            weaponObject.barrelRoot.Rotate(delta * info.barrelSpin * fireRateModifier, 0f, 0f);
        }
    }

    /// <summary>
    /// Fires one volley, or one burst step at slot index, unless CheckCollision reports the muzzle
    /// blocked. Even spacing with 5 shots over 20 degrees gives interval 5 and offsets -10, -5, 0,
    /// 5, 10. Mixed gives interval 4 and offsets -10 + 4i plus a random 0 to 4.
    /// </summary>
    public void FireLoop(int index)
    {
        if (CheckCollision())
        {
            return;
        }

        float interval = 0f;
        if (info.spreadType == SpreadType.Even && info.ammoFired > 1)
        {
            interval = currentSpread / (info.ammoFired - 1);
        }
        else if (info.spreadType == SpreadType.Mixed && info.ammoFired > 1)
        {
            interval = currentSpread / info.ammoFired;
        }

        // A timed burst fires burstSize projectiles per step, all in the step's slot. An instant
        // volley fires ammoFired projectiles, one per slot i.
        for (int i = 0; i < (info.ammoInterval > 0 ? info.burstSize : info.ammoFired); i++)
        {
            float s = 0f;
            if (info.spreadType == SpreadType.Random)
            {
                s = GetRandomSpreadAngle();
            }
            else if (info.spreadType == SpreadType.Even && info.ammoFired > 1)
            {
                s = -currentSpread * 0.5f + (info.ammoInterval > 0 ? index : i) * interval;
            }
            else if (info.spreadType == SpreadType.Mixed && info.ammoFired > 1)
            {
                s = -currentSpread * 0.5f + (info.ammoInterval > 0 ? index : i) * interval + (float)(rand.NextDouble() * interval);
            }

            Fire(s);
        }
    }

    /// <summary>
    /// Energy weapons gain one heat per shot and others lose one round; free-ammo time skips both.
    /// </summary>
    public void ConsumeAmmo()
    {
        if (freeAmmo)
        {
            return;
        }
        if (info.clipType == ClipType.Energy)
        {
            heat += 1f;
        }
        else
        {
            ammo--;
        }
    }

    /// <summary>
    /// Non-energy weapons reload automatically only at exactly zero ammo with reloadEmptyClip set.
    /// Energy weapons overheat into a reload once heat reaches the clip size.
    /// </summary>
    public void CheckReload()
    {
        if (info.clipType != ClipType.Energy)
        {
            if (ammo == 0 && info.reloadEmptyClip)
            {
                StartReload();
            }
        }
        else
        {
            if (heat >= modifiedClipSize)
            {
                StartReload();
            }
        }
    }

    /// <summary>
    /// Takes the trigger and reload buttons and the aim angle. Single fire arms only on the press
    /// edge, auto fire follows the button, and chargeable weapons are armed later by UpdateState
    /// from charge. triggerDown is updated last so edge checks compare against the previous call.
    /// </summary>
    public void HandleInput(bool triggerState, bool reloadButtonState, float angle_)
    {
        if (reloadButtonState)
        {
            Reload();
        }

        // With the database option on, a raised shield in the other hand disables this weapon,
        // clearing both trigger flags.
        if (WeaponDatabase.Instance.disableOtherWeaponWhenShieldIsActive && info.effect != Effect.Shield && otherWeapon != null && otherWeapon.isShieldActive)
        {
            triggerActive = false;
            triggerDown = false;
            return;
        }

        spawnAngle = angle_;

        if (info.fireType == FireType.SingleFire)
        {
            if (!triggerDown && triggerState)
            {
                triggerActive = true;
            }
        }
        else if (info.fireType == FireType.Chargeable)
        {
            if (ammo > 0)
            {
                // On the press edge, eBola restarts charge from zero and other weapons play
                // ChargeStart. With no ammo, pressing the trigger requests a reload instead.
                if (triggerState && !triggerDown && !isReloading)
                {
                    if (info.effect == Effect.eBola)
                    {
                        charge = 0f;
                    }
                    else
                    {
                        PlayAnimation("ChargeStart", 0.5f);
                    }
                }
            }
            else
            {
                if (triggerState && !isReloading)
                {
                    Reload();
                }
            }
        }
        else
        {
            triggerActive = triggerState;
        }

        triggerDown = triggerState;

        // An internal magazine loading one round at a time can be cut short by the trigger once a
        // round is in and Reload's cooldown has passed.
        if (info.clipType == ClipType.InternalMagazine && isReloading)
        {
            if (triggerDown && ammo > 0 && reloadCooldownTimer <= 0f)
            {
                InterruptReload();
            }
        }
    }

    /// <summary>
    /// Energy weapons and full clips are ignored. The cooldown is one fire interval, e.g. 0.25 s at
    /// 4 shots per second, before the trigger may interrupt.
    /// </summary>
    public void Reload()
    {
        if (info.clipType != ClipType.Energy && ammo < modifiedClipSize)
        {
            StartReload();
            reloadCooldownTimer = 1f / currentFireRate;
        }
    }

    /// <summary>
    /// Does nothing while a reload runs. Magazines wait reloadTime. Internal magazines enter
    /// prereload when it has a time, or start loading the first round. Energy weapons just enter
    /// the draining state.
    /// </summary>
    private void StartReload()
    {
        startReload = false;
        if (!isReloading)
        {
            ReloadPulseGamepad();
            switch (info.clipType)
            {
                case ClipType.Energy:
                    reloadState = ReloadState.Reloading;
                    break;

                case ClipType.Magazine:
                    reloadState = ReloadState.Reloading;
                    reloadTimer = info.reloadTime;
                    break;

                case ClipType.InternalMagazine:
                    if (info.prereloadTime > 0f)
                    {
                        reloadState = ReloadState.Prereload;
                        reloadTimer = info.prereloadTime;
                    }
                    else
                    {
                        reloadState = ReloadState.Reloading;
                        reloadTimer = info.reloadTime;
                        PlayAnimation("Reload", reloadSpeedModifier * info.reloadAnimationSpeed);
                    }
                    break;
            }

            OnReload();
        }
    }
    /// <summary>
    /// Pulses the owner's gamepad on this weapon's side.
    /// </summary>
    private void ReloadPulseGamepad()
    {
        if (hasPlayer)
        {
            GamepadManager.Vibrate(player.info.input, GamepadPulse.Reload, isLeft ? GamepadPulse.Side.Left : GamepadPulse.Side.Right, 1f);
        }
    }

    /// <summary>
    /// Stops loading at once. Non-chargeable weapons then fire immediately with the rounds already
    /// in, because the timer is cleared and the trigger armed.
    /// </summary>
    private void InterruptReload()
    {
        if (info.clipType == ClipType.InternalMagazine && isReloading)
        {
            SampleAnimation("Shoot", 0f);
            if (info.fireType != FireType.Chargeable)
            {
                triggerActive = true;
            }

            reloadState = ReloadState.NotReloading;
            reloadTimer = 0f;
            timer = 0f;
            firing = 0;

            OnReloadEnd();
        }
    }

    /// <summary>
    /// Advances the reload by reload-speed-scaled time and drives the optional ReloadLoop and
    /// ReloadEnd clips. It ends by clearing triggerActive, so presses during a reload do not fire
    /// when it ends.
    /// </summary>
    private void UpdateReload(float delta)
    {
        delta *= reloadSpeedModifier;
        if (null != anim && anim.GetClip("ReloadLoop") != null && reloadState == ReloadState.Reloading)
        {
            // Non-internal magazines switch to ReloadEnd once the remaining time fits that clip;
            // otherwise the loop restarts whenever nothing plays.
            if (!anim.IsPlaying("ReloadEnd") && info.clipType != ClipType.InternalMagazine && reloadTimer <= anim["ReloadEnd"].length)
            {
                PlayAnimation("ReloadEnd", reloadSpeedModifier * info.reloadAnimationSpeed);
            }
            else if (!anim.isPlaying)
            {
                PlayAnimation("ReloadLoop", reloadSpeedModifier * info.reloadAnimationSpeed);
            }
        }

        switch (info.clipType)
        {
            case ClipType.Energy:
                if (info.reloadSound.hasClip && !AudioCore.isPaused)
                {
                    if (reloadAudioSource == null || !reloadAudioSource.isPlaying || reloadAudioSource.clip != info.reloadSound.clip)
                    {
                        reloadAudioSource = AudioCore.Play(info.reloadSound, playerPosition);
                    }
                }
                // Heat drains at the unmultiplied clipSize per reloadTime: 20 over 2 s is 10 per
                // second, further scaled by reload speed through delta.
                heat -= info.clipSize / info.reloadTime * delta;
                if (heat <= 0f)
                {
                    heat = 0f;
                    reloadState = ReloadState.NotReloading;
                    OnReloadEnd();
                }
                break;

            case ClipType.Magazine:
                {
                    reloadTimer -= delta;
                    if (reloadTimer <= 0f)
                    {
                        // The whole clip refills at once, and the shot timer is cleared so the
                        // weapon can fire immediately.
                        ammo = modifiedClipSize;
                        reloadState = ReloadState.NotReloading;
                        timer = 0f;
                        firing = 0;

                        OnReloadEnd();
                    }
                }
                break;

            case ClipType.InternalMagazine:
                {
                    reloadTimer -= delta;

                    if (reloadTimer <= 0f)
                    {
                        // Internal magazines go through prereload, then one round per reloadTime
                        // with its own sound and pulse, then an optional postreload before
                        // returning to ready.
                        switch (reloadState)
                        {
                            case ReloadState.Prereload:
                                reloadState = ReloadState.Reloading;
                                reloadTimer = info.reloadTime;
                                PlayAnimation("Reload", reloadSpeedModifier * info.reloadAnimationSpeed);
                                break;
                            case ReloadState.Reloading:
                                {
                                    ReloadPulseGamepad();
                                    if (info.reloadSound != null && info.reloadSound.hasClip)
                                    {
                                        AudioCore.Play(info.reloadSound, playerPosition);
                                    }
                                    // Each elapsed reloadTime adds one round, so 6 rounds from
                                    // empty take six periods.
                                    ammo++;

                                    if (ammo < modifiedClipSize)
                                    {
                                        reloadTimer = info.reloadTime;
                                        PlayAnimation("Reload", reloadSpeedModifier * info.reloadAnimationSpeed);
                                    }
                                    else
                                    {
                                        if (info.postreloadTime > 0f)
                                        {
                                            PlayAnimation("ReloadEnd", reloadSpeedModifier * info.reloadAnimationSpeed);
                                            reloadState = ReloadState.Postreload;
                                            reloadTimer = info.postreloadTime;
                                        }
                                        else
                                        {
                                            reloadState = ReloadState.NotReloading;
                                            reloadTimer = 0f;
                                            timer = 0f;
                                            firing = 0;

                                            OnReloadEnd();
                                        }
                                    }
                                }
                                break;
                            case ReloadState.Postreload:
                                reloadState = ReloadState.NotReloading;
                                reloadTimer = 0f;
                                timer = 0f;
                                firing = 0;

                                OnReloadEnd();
                                break;
                        }
                    }
                }
                break;
        }
        triggerActive = false;
    }

    /// <summary>
    /// Reload-start effects: refresh the sight, play the reload sound unless each round plays its
    /// own, restart every particle system under root for Hellwhip, and lower a raised shield. The
    /// Reload clip is sped up or slowed to fit reloadTime; a 1.5 s clip over 3 s plays at 0.5
    /// before the speed multipliers.
    /// </summary>
    public void OnReload()
    {
        UpdateLaserState();

        if (info.reloadSound != null && info.reloadSound.hasClip && info.clipType != ClipType.InternalMagazine)
        {
            AudioCore.Play(info.reloadSound, playerPosition);
        }

        if (info.effect == Effect.Hellwhip)
        {
            particleSystems = root.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Play();
            }
        }

        if (info.effect == Effect.Shield)
        {
            PlayAnimation("ShootEnd", info.firingAnimationSpeed);
            if (null != activeGameObject)
            {
                activeGameObject.transform.SetParent(null, false);
                Pool.Destroy(activeGameObject);
                activeGameObject = null;
            }
        }

        if (null != anim && anim.GetClip("Reload") != null)
        {
            PlayAnimation("Reload", anim["Reload"].length / info.reloadTime * reloadSpeedModifier * info.reloadAnimationSpeed);
        }
        else
        {
            PlayAnimation("ReloadStart", info.reloadAnimationSpeed);
        }
    }

    /// <summary>
    /// Emission rises by 200 per second of charge and caps at 400 after 2 s. It only runs once
    /// Activate has created the effect.
    /// </summary>
    private void eBolaCharge()
    {
        if (null != eBolaChargeEffect)
        {
            eBolaEmissionRate = Mathf.Min(400f, charge * 200f);
            chargeParticle.emissionRate = eBolaEmissionRate;
            chargeParticle.transform.position = transform.position;
        }
    }

    /// <summary>
    /// Emission rises by 400 per second of charge and caps at 2000 after 5 s; each system is
    /// restarted.
    /// </summary>
    private void laserCharge()
    {
        if (chargeParticles != null)
        {
            laserEmissionRate = Mathf.Min(2000f, charge * 400f);
            foreach (ParticleSystem ps in chargeParticles)
            {
                if (ps)
                {
                    ps.Play();
                    ps.emissionRate = laserEmissionRate;
                }
            }
        }
    }

    /// <summary>
    /// Spawns the firing effect at the weapon, facing the aim.
    /// </summary>
    private void GetWellEffect()
    {
        GameObject obj = Pool.Instantiate(info.firingEffectPrefab);
        obj.transform.position = transform.position;
        obj.transform.eulerAngles = new Vector3(0f, spawnAngle, 0f);
    }

    /// <summary>
    /// Binds the weapon to a player and shows its ring, sight colour and raise pose. Update does
    /// nothing until this runs. eBola logs and returns early if its charge effect is missing.
    /// </summary>
    public void Activate(PlayerController pl)
    {
        isActive = true;
        player = pl;
        UpdateLaserState();
        if (null != pl)
        {
            infoRing = pl.indicator.weaponInfos[isLeft ? 0 : 1];
            if (null != infoRing)
            {
                infoRing.gameObject.SetActive(true);
            }
            SetLaserColor(player.info.color.mainColor);
        }
        if (null != anim && anim.GetClip("PullUp"))
        {
            PlayAnimation("PullUp");
        }
        else
        {
            SampleAnimation("Idle");
        }

        if (null != shieldCollider)
        {
            shieldCollider.enabled = true;
        }

        if (info.effect == Effect.eBola)
        {
            if (info.chargeEffectPrefab == null)
            {
                Debug.Log("Missing charge effect: " + name);
                return;
            }
            eBolaChargeEffect = Pool.Instantiate(info.chargeEffectPrefab);
            chargeParticle = eBolaChargeEffect.GetComponentInChildren<ParticleSystem>();
            chargeParticle.transform.position = transform.position;
        }

        // The Railgun starts its charge particles at zero emission so only laserCharge shows them,
        // and uses a RaycastRoot child as the beam origin if one exists.
        if (info.id == "Railgun")
        {
            chargeParticles = root.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in chargeParticles)
            {
                var em = ps.emission;
                em.rate = new ParticleSystem.MinMaxCurve(0f, 0f);
            }
            RaycastRoot rr = GetComponentInChildren<RaycastRoot>();

            if (rr)
            {
                raycastRoot = rr.transform;
            }
        }
    }

    /// <summary>
    /// Recomputes stats while the player and partner are still set, then unlinks the partner on
    /// both sides. It hides the ring, pools the dome and charge effect, and disables the shield
    /// collider; the last call sees isActive false and hides the sight.
    /// </summary>
    public void Deactivate()
    {
        UpdateStats();
        isActive = false;
        if (null != otherWeapon)
        {
            otherWeapon.otherWeapon = null;
            otherWeapon = null;
        }
        player = null;
        if (null != infoRing)
        {
            infoRing.gameObject.SetActive(false);
            infoRing = null;
        }

        if (null != activeGameObject)
        {
            activeGameObject.transform.SetParent(null, false);
            Pool.Destroy(activeGameObject);
            activeGameObject = null;
        }

        if (null != eBolaChargeEffect)
        {
            Pool.Destroy(eBolaChargeEffect);
            eBolaChargeEffect = null;
            chargeParticle = null;
        }

        if (null != shieldCollider)
        {
            shieldCollider.enabled = false;
        }

        UpdateLaserState();
    }

    /// <summary>
    /// Rebuilds every multiplier from 1. Parts at enum positions 2 to 4 scale reload speed and
    /// magazine size. Abilities whose isActive is true are skipped; the rest multiply in tier
    /// modifiers, some only for a weapon type or partner. Effects compound: 1.2 and 0.9 give 1.08.
    /// </summary>
    public void UpdateStats()
    {
        fireRateMultiplier = 1f;
        reloadSpeedMultiplier = 1f;
        magazineSizeMultiplier = 1f;
        damageMultiplier = 1f;
        bulletSpeedMultiplier = 1f;
        spreadMultiplier = 1f;
        if (hasPlayer)
        {
            for (int i = 2; i < 5; i++)
            {
                Part p = player.model.GetPart((Part.Position)i);
                if (null == p)
                {
                    continue;
                }
                reloadSpeedMultiplier *= p.partInfo.reloadSpeedModifier;
                magazineSizeMultiplier *= p.partInfo.magazineSizeModifier;
            }
            foreach (Ability ab in player.info.abilities)
            {
                if (ab.isActive)
                {
                    continue;
                }
                switch (ab.id)
                {
                    case "Strongthumbs":
                        magazineSizeMultiplier *= ab.tierInfo.modifier;
                        break;
                    case "ShieldExpertise":
                        if (null != otherWeapon && otherWeapon.info.effect == Effect.Shield)
                        {
                            damageMultiplier *= ab.tierInfo.modifier;
                            reloadSpeedMultiplier *= ab.tierInfo.modifier2;
                        }
                        break;
                    case "BulletBonus":
                        if (info.weaponType == WeaponType.Bullet)
                        {
                            damageMultiplier *= ab.tierInfo.modifier;
                            fireRateMultiplier *= ab.tierInfo.modifier2;
                        }
                        break;
                    case "DifferentWeaponBonus":
                        if (null != otherWeapon && otherWeapon.info.id != info.id)
                        {
                            damageMultiplier *= ab.tierInfo.modifier;
                            reloadSpeedMultiplier *= ab.tierInfo.modifier2;
                        }
                        break;
                    case "LessSpread":
                        spreadMultiplier *= ab.tierInfo.modifier;
                        break;
                    case "Triggerhappy":
                        fireRateMultiplier *= ab.tierInfo.modifier;
                        break;
                    case "SameWeaponBonus":
                        if (null != otherWeapon && otherWeapon.info.id == info.id)
                        {
                            damageMultiplier *= ab.tierInfo.modifier;
                            reloadSpeedMultiplier *= ab.tierInfo.modifier2;
                        }
                        break;
                    case "EnergyWeaponBonus":
                        if (info.weaponType == WeaponType.Energy)
                        {
                            damageMultiplier *= ab.tierInfo.modifier;
                            magazineSizeMultiplier *= ab.tierInfo.modifier2;
                        }
                        break;
                    case "SmoothOperator":
                        reloadSpeedMultiplier *= ab.tierInfo.modifier;
                        break;
                    case "SniperBonus":
                        if (info.weaponType == WeaponType.Sniper)
                        {
                            damageMultiplier *= ab.tierInfo.modifier;
                            reloadSpeedMultiplier *= ab.tierInfo.modifier2;
                        }
                        break;
                    case "FasterBullets":
                        bulletSpeedMultiplier *= ab.tierInfo.modifier;
                        break;
                }
            }
        }
    }

    public void UpdateLaserState()
    {
        if (null == info.laserSightPrefab)
        {
            return;
        }

        // The sight shows only when active and not reloading, the player is not running, the shot
        // timer has expired for weapons that hide it while firing, and no blocking animation
        // plays.
        bool state = isActive && !isReloading && (!hasPlayer || !player.isRunning) && (!info.hideLaserWhenFiring || timer <= 0f) && !preventFiring;

        if (info.attackType == AttackType.Melee)
        {
            return;
        }
        // Melee weapons returned above; others create the sight lazily as a child.
        if (null == laser)
        {
            laser = Instantiate(info.laserSightPrefab);
            laser.transform.SetParent(transform, false);
        }

        // A visible sight is turned to the torso first so its renderer update uses the current
        // facing.
        if (state && hasPlayer)
        {
            transform.rotation = Quaternion.Euler(0f, player.torsoRotation - 90f, 0f);
            laser.UpdateRenderer();
        }

        if (laser.gameObject.activeSelf != state)
        {
            laser.gameObject.SetActive(state);
        }
    }

    public void SetLaserColor(Color color)
    {
        if (null == laser)
        {
            return;
        }
        laser.SetColor(color);
    }

    /// <summary>
    /// Spawns the firing effect facing the aim; for non-heal weapons it may follow the player. The
    /// one-shot fire sound is skipped for shields, which play it when raised, and for weapons with
    /// a loop sound.
    /// </summary>
    private void OnFire()
    {
        if (info.effect == Effect.Heal && info.firingEffectPrefab != null)
        {
            GameObject obj = Pool.Instantiate(info.firingEffectPrefab);
            obj.transform.position = transform.position;
            obj.transform.eulerAngles = new Vector3(0f, spawnAngle, 0f);
        }
        else if (info.firingEffectPrefab != null)
        {
            GameObject obj = Pool.Instantiate(info.firingEffectPrefab);
            obj.transform.position = transform.position;
            obj.transform.eulerAngles = new Vector3(0f, spawnAngle, 0f);

            if (info.effectInheritPosition && hasPlayer)
            {
                obj.transform.parent = player.transform;
            }
        }

        if (info.effect != Effect.Shield && info.fireSound != null && !loopingFireSound)
        {
            AudioCore.Play(info.fireSound, playerPosition);
        }
    }

    /// <summary>
    /// Internal magazines skip the end sound and pulse here, since each loaded round already pulsed
    /// and played the reload sound.
    /// </summary>
    private void OnReloadEnd()
    {
        if (info.reloadEndSound != null && info.reloadEndSound.hasClip && info.clipType != ClipType.InternalMagazine)
        {
            AudioCore.Play(info.reloadEndSound, playerPosition);
        }

        if (info.clipType != ClipType.InternalMagazine)
        {
            ReloadPulseGamepad();
        }
        UpdateLaserState();
    }

    /// <summary>
    /// Reports a blocked muzzle: a 1-unit ray from the weapon toward the player's centre, on the
    /// layers the mask allows, hits something other than the owner, or a collider on the
    /// AIPathfindingBlock layer lies within 0.1 units.
    /// </summary>
    private bool CheckCollision()
    {
        if (!hasPlayer)
        {
            return false;
        }
        bool colliding = false;
        RaycastHit hit;
        Vector3 end = player.transform.position;
        end.y = transform.position.y;
        Ray ray = new Ray(transform.position, end - transform.position);
        if (Physics.Raycast(ray, out hit, 1f, ~20484))
        {
            if (player != hit.collider.GetComponent<PlayerController>())
            {
                colliding = true;
            }
        }
        if (!colliding)
        {
            Collider[] cols = Physics.OverlapSphere(transform.position, 0.1f);
            foreach (Collider c in cols)
            {
                if (c.gameObject.layer == LayerMask.NameToLayer("AIPathfindingBlock"))
                {
                    colliding = true;
                    break;
                }
            }
        }
        return colliding;
    }

    /// <summary>
    /// Stops all clips and restarts the named one at the given speed. Returns false when the
    /// Animation or the clip is missing.
    /// </summary>
    private bool PlayAnimation(string animationName, float speed = 1f)
    {
        if (null != anim && anim.GetClip(animationName) != null)
        {
            anim[animationName].speed = speed;
            anim.Stop();
            anim.Play(animationName);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Poses the model at a normalized point of the clip, then disables the state so the pose holds
    /// without advancing.
    /// </summary>
    public void SampleAnimation(string animationName, float normalizedTime = 0f)
    {
        if (null != anim && anim.GetClip(animationName) != null)
        {
            anim.Play(animationName);
            AnimationState animationState = anim[animationName];
            animationState.enabled = true;
            animationState.weight = 1f;
            animationState.normalizedTime = normalizedTime;
            anim.Sample();
            animationState.enabled = false;
        }
    }

    /// <summary>
    /// Negative ids mean no effect. Otherwise a pooled effect is placed at the point and faces
    /// along the surface normal.
    /// </summary>
    private void HitVFX(Vector3 point, Vector3 normal, int id)
    {
        if (id >= 0)
        {
            Component comp = ProjectileHitVFXManager.instance.Get(id);
            comp.transform.position = point;
            comp.transform.rotation = Quaternion.LookRotation(normal, Vector3.up);
            comp.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Copy of one hit, needed because the shared buffer is overwritten by the next cast.
    /// </summary>
    public class LaserHitInfo
    {
        public GameObject gameObject;
        public Vector3 point;
        public Vector3 normal;

        public LaserHitInfo(RaycastHit hit)
        {
            gameObject = hit.collider.gameObject;
            point = hit.point;
            normal = hit.normal;
        }
    }

    /// <summary>
    /// Chooses the first branch in Fire: Melee for shields, Laser for beams; anything else goes
    /// through the effect checks.
    /// </summary>
    public enum AttackType
    {
        Melee,
        Projectile,
        Laser
    }

    /// <summary>
    /// Energy builds heat and drains it back, Magazine refills whole, and InternalMagazine loads
    /// one round at a time.
    /// </summary>
    public enum ClipType
    {
        None,
        Energy,
        Magazine,
        InternalMagazine
    }

    /// <summary>
    /// Only Charge and Ammo change damage in currentDamage; the rest use flat damage.
    /// </summary>
    public enum DamageChangeType
    {
        Constant,
        Charge,
        Ammo,
        Time,
        Distance
    }

    public enum Effect
    {
        None,
        eBola,
        Speargun,
        Hellwhip,
        Heal,
        Shield,
        Cryo
    }

    /// <summary>
    /// SingleFire fires per press, Chargeable builds charge first, and Auto fires while held.
    /// </summary>
    public enum FireType
    {
        SingleFire,
        Chargeable,
        Auto
    }

    /// <summary>
    /// Phases of a reload; only internal magazines use Prereload and Postreload.
    /// </summary>
    private enum ReloadState
    {
        NotReloading,
        Prereload,
        Reloading,
        Postreload
    }

    /// <summary>
    /// Controls how FireLoop places shots: Random per shot, Even at fixed slots, and Mixed at slots
    /// with random jitter inside each.
    /// </summary>
    public enum SpreadType
    {
        Random,
        Even,
        Mixed
    }

    /// <summary>
    /// Category checked by UpdateStats bonuses and by Fire's explosion multipliers.
    /// </summary>
    public enum WeaponType
    {
        None,
        Melee,
        Bullet,
        Energy,
        Explosion,
        Sniper
    }
}
