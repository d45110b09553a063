/*
 * A pooled falling grenade that its ArtilleryStrike owner launches from a height; it spins as it
 * falls and explodes once, either when it touches something or when its lifetime runs out. Launch
 * resets physics, the warning sound, the trail and the ground marker. Update animates the ground
 * marker and makes the warning sound louder as the grenade nears the ground. OnExplode applies
 * damage through Explosion, shows an effect, detaches the trail and deactivates the object so it
 * can be launched again. Radius and damage come from the owner's beacon when there is one,
 * otherwise from this grenade's own fields.
 */
using UnityEngine;

public class ArtilleryGrenade : MonoBehaviour
{
/// <summary>
    /// The last ArtilleryStrike script to launch this grenade.
    /// </summary>
    public ArtilleryStrike owner { get; set; }

    /// <summary>
    /// Whether or not the grenade has exploded.
    /// </summary>
    public bool hasExploded { get; private set; }

    /// <summary>
    /// Gets the "height" of the grenade; out of the alotted height for explosion, how close is this grenade?
    /// </summary>
    float height
    {
        get
        {
            // Fraction of the launch height still left, clamped to 0..1: launched at y=20 and now
            // at y=5 gives 0.25. baseHeight is set by Launch, so this starts at 1.
            return Mathf.Clamp01(transform.position.y / baseHeight);
        }
    }

    // Explosion Parameters
    public float splashRadius = 4.0f;
    public float damage = 0.50f;
    public Explosion.IgnoreOptions explosionIgnoreOptions;
    float explosionParticleHeight = 0.05f;
    public int explosionVfxID = 12;

    // Visuals and sound
    public HeatDistortAnimator blastWaveAnimator;
    public ParticleSystem trailParticleSystem;
    public SoundEffect explosionSound;
    public AudioSource indicatorSound;
    public Transform groundIndicator;
    public Transform groundOuterCrosshair;

    [HideInInspector] public float baseHeight = 20.0f;
    public float indicatorScale = 1.0f;
    public float indicatorRotationSpeed = 10.0f;
    public float crosshairScaleSin = 0.5f;
    public float crosshairFrequency = 2.0f;
    public float crosshairMidpoint = 1.0f;

    Rigidbody rigidbody;
    float lifetime = 8.0f;

    void Start()
    {
    }

    void Update()
    {
        if (!hasExploded)
        {
            transform.Rotate(new Vector3(0.0f, Time.deltaTime * 60.0f, 0.0f), Space.Self);
            // Frame-rate-scaled ease toward indicatorScale rather than a fixed-duration tween.
            groundIndicator.localScale = Vector3.Lerp(groundIndicator.localScale, Vector3.one * indicatorScale, Time.deltaTime * 10.0f);
            groundIndicator.Rotate(0.0f, Time.deltaTime * indicatorRotationSpeed, 0.0f, Space.World);
            Vector3 indicatorPosition = groundIndicator.position;
            // Pinned just above the ground every frame so the marker stays flat on the floor while
            // its x and z follow the grenade.
            indicatorPosition.y = 0.02f;
            groundIndicator.position = indicatorPosition;
            // Volume is 2 * (1 - height), clamped: silent at launch height, 0.5 at height 0.75,
            // and full from height 0.5 down to the ground.
            indicatorSound.volume = Mathf.Clamp01(2.0f * (1.0f - height));
            // Oscillates around crosshairMidpoint by ±crosshairScaleSin; the defaults give a scale
            // between 0.5 and 1.5 with a period of about 3.14 s.
            float crosshairScale = Mathf.Sin(Time.time * crosshairFrequency) * crosshairScaleSin + crosshairMidpoint;
            groundOuterCrosshair.localScale = new Vector3(crosshairScale, crosshairScale, crosshairScale);
            lifetime -= Time.deltaTime;
            if (lifetime <= 0.0f)
            {
                // On timeout the blast point is the ground directly below the grenade, not its
                // current height.
                OnExplode(new Vector3(transform.position.x, 0.0f, transform.position.z));
            }
        }
        else
        {
            if (indicatorSound.isPlaying)
            {
                indicatorSound.Stop();
            }
            groundIndicator.localScale = Vector3.zero;
        }
        // With time stopped, the looping warning sound is halted; only the next Launch starts it
        // again.
        if (Time.timeScale <= 0.0f && indicatorSound.isPlaying)
        {
            indicatorSound.Stop();
        }
    }

    /// <summary>
    /// Drops the grenade from the given position.
    /// </summary>
    public void Launch(Vector3 position)
    {
        gameObject.SetActive(true);
        indicatorSound.volume = 0.0f;
        indicatorSound.loop = true;
        indicatorSound.Play();
        // The launch y becomes the reference for height, so the height fraction and the warning
        // volume are measured against where this drop began.
        baseHeight = position.y;
        transform.position = position;
        hasExploded = false;
        // The Rigidbody is looked up once, on the first launch, and cached.
        if (null == rigidbody)
        {
            rigidbody = GetComponent<Rigidbody>();
        }
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        // Re-attached because OnExplode detaches the trail from this object.
        trailParticleSystem.transform.parent = transform;
        trailParticleSystem.transform.localPosition = Vector3.zero;
        trailParticleSystem.Play();
        groundIndicator.position = new Vector3(position.x, 0.02f, position.z);
        // Reset so a reused grenade gets the full 8 s timeout again.
        lifetime = 8.0f;
    }

    void OnCollisionEnter(Collision data)
    {
        // Only the first contact point is used as the blast centre.
        OnExplode(data.contacts[0].point);
    }

    void OnExplode(Vector3 point)
    {
        // Guards against a second explosion, for example from a timeout and a collision in the
        // same frame or from several collisions.
        if (hasExploded) { return; }
        hasExploded = true;
        // Requires owner to be set; a beacon makes this player-ability damage credited to the
        // beacon's player, otherwise it is enemy damage.
        if (null != owner.beacon)
        {
            Explosion.CalculateExplosion(point, owner.beacon.explosionRadius, owner.beacon.explosionDamage, DamageSource.PlayerAbility, "Artillery", owner.beacon.playerController, 0.25f, explosionIgnoreOptions);
        }
        else
        {
            Explosion.CalculateExplosion(point, splashRadius, damage, DamageSource.Enemy, "ArtilleryStrike", null, 0.25f, explosionIgnoreOptions);
        }
        if (explosionVfxID > 0)
        {
            // The effect is sized by splashRadius and placed at the grenade's x and z, just above
            // the ground.
            ProjectileHitVFXManager.instance.Get(explosionVfxID, splashRadius, new Vector3(transform.position.x, explosionParticleHeight, transform.position.z)).gameObject.SetActive(true);
        }
        // Detached before deactivation so particles already emitted are not hidden along with the
        // grenade.
        trailParticleSystem.transform.parent = null;
        trailParticleSystem.Stop();
        gameObject.SetActive(false);
    }
}
