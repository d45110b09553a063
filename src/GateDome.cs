/*
 * Drops a dome from 30 units above a target, speeding up until it reaches ground level, then sizes
 * it, waits an activation delay, swings its attachments, starts the beam and enables collision
 * once the shader height has settled. While enabled, a non-boss dome counts its lifetime down on
 * the health bar; at zero it shuts itself off, the shader recedes, and once the height passes 511
 * it explodes and deactivates. Boss domes never count down; once no longer enabled and receded
 * they deactivate and are destroyed without an explosion. Update and the coroutines coordinate
 * through isEnabled, effectHeight and lifeTime.
 */
using UnityEngine;
using System.Collections;

public class GateDome : MonoBehaviour
{
    public Renderer domeRenderer;
    public GameObject domeRoot;
    public GameObject colliderObject;

    [HideInInspector] public bool isEnabled = false;
    public Color baseColor;
    public Color blinkColor;
    public Explosion explosion;
    public ParticleSystem groundHitParticles;
    public SuperchargeEffect beamEffect;
    public SoundEffect warningSound;
    public EnemyHealthBar healthBar;

    private Material lightGlowMaterial;
    public Renderer lightGlowRenderer;
    public bool boss;
    bool alertColor;

    public Transform[] attachments;

    /// <summary>
    /// Final dome size; Place or PlaceImmediately overwrite it, and the beam uses it as its range.
    /// </summary>
    float diameter = 8f;
    float effectHeight = 512f;
    public float lifeTime = 10f;
    public float activationDelay = 2.5f;
    public float spearDropSpeed = 20f;
    public float diameterIncreasePerPlayer = 0.25f;

    /// <summary>
    /// Reset to 10 at the start of every drop, then raised each frame by spearDropSpeed.
    /// </summary>
    private float fallSpeed = 10f;

    void Awake()
    {
        colliderObject.SetActive(false);
        domeRoot.transform.localScale = Vector3.zero;
        // Gives this dome its own copy of the glow material, so later tint changes do not alter
        // other renderers sharing the original.
        lightGlowMaterial = new Material(lightGlowRenderer.material);
        lightGlowRenderer.material = lightGlowMaterial;
    }

    void Update()
    {
        // The shader height eases toward 12 while enabled and 512 while off; the thresholds 13 and
        // 511 below rely on these targets being approached but never reached exactly.
        effectHeight = Mathf.Lerp(effectHeight, isEnabled ? 12 : 512, Time.deltaTime * 10f);
        domeRenderer.material.SetFloat("_Height", effectHeight);

        if (isEnabled)
        {
            if (!boss)
            {
                // The remaining lifetime doubles as the health bar value, so the bar drains over
                // the dome's life.
                lifeTime -= Time.deltaTime;
                if (healthBar)
                    healthBar.SetHealth(lifeTime);
                if (lifeTime <= 0f)
                    OnDisable();
            }

            // The collider turns on only once the effect is within one unit of its target height,
            // so the dome is not solid while still growing.
            if (effectHeight <= 13f)
                colliderObject.SetActive(true);
        }
        else if (effectHeight >= 511f)
        {
            // A non-boss dome switched off with lifetime left is left in place here.
            if (lifeTime <= 0f || boss)
            {
                if (!boss)
                {
                    // The explosion is unparented first so it keeps playing after the dome
                    // deactivates; Place parents it back for reuse.
                    explosion.transform.parent = null;
                    explosion.gameObject.SetActive(true);
                    explosion.Explode(transform.position);
                }
                gameObject.SetActive(false);

                if (boss)
                    Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Only clears the flag; Update then lets the shader recede and, for boss or expired domes,
    /// removes the object.
    /// </summary>
    public void Shutdown()
    {
        if (!isEnabled)
            return;

        isEnabled = false;
    }

    /// <summary>
    /// Extra players widen the dome: diameter 8 with 0.25 per player and 3 active players gives 8 +
    /// 8 × 0.25 × 2 = 12. The dome starts 30 units up and the Drop coroutine takes it down.
    /// </summary>
    public void Place(Vector3 targetPosition, float diameter, float lifetime, float activationDelay)
    {
        explosion.transform.parent = transform;
        explosion.gameObject.SetActive(false);

        gameObject.SetActive(true);
        lifeTime = lifetime;
        this.diameter = diameter + (diameter * diameterIncreasePerPlayer * (Game.Instance.activePlayerCount - 1));
        this.activationDelay = activationDelay;
        transform.position = targetPosition + Vector3.up * 30f;
        StartCoroutine(Drop(targetPosition));
    }

    /// <summary>
    /// Skips the drop, activation delay and health bar setup; the dome is enabled at once at full
    /// size.
    /// </summary>
    public void PlaceImmediately(Vector3 position, float diam)
    {
        diameter = diam;
        transform.position = position;
        domeRoot.transform.localScale = Vector3.one * diameter;
        isEnabled = true;
    }

    /// <summary>
    /// Snaps to y = 0 because the last falling step can overshoot below ground, and resets the
    /// shader height so the effect grows from fully off.
    /// </summary>
    public void OnGroundHit()
    {
        StopAllCoroutines();
        effectHeight = 512f;
        Vector3 pos = transform.position;
        pos.y = 0f;
        transform.position = pos;
        domeRoot.transform.localScale = Vector3.one * diameter;
        groundHitParticles.Play();
        StartCoroutine(ActivationSequence(activationDelay));
        
        StartCoroutine(UpdateColor());

        // Lifetime becomes the bar's maximum so the countdown in Update shows as a draining bar.
        healthBar.baseHealth = lifeTime;
        healthBar.SetHealth(lifeTime);
        healthBar.gameObject.SetActive(true);
    }

    /// <summary>
    /// Also runs as Unity's disable callback, so deactivating the object turns off the collider,
    /// beam and health bar.
    /// </summary>
    void OnDisable()
    {
        isEnabled = false;
        colliderObject.SetActive(false);

        if (beamEffect)
            beamEffect.Stop();

        if (healthBar)
            healthBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fall speed starts at 10 and gains spearDropSpeed each second; with 20, after one second the
    /// dome falls at 30 units per second.
    /// </summary>
    IEnumerator Drop(Vector3 position)
    {
        AudioCore.Play(warningSound);
        fallSpeed = 10f;
        while (transform.position.y > 0f)
        {
            transform.position -= fallSpeed * Time.deltaTime * Vector3.up;
            fallSpeed += spearDropSpeed * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        OnGroundHit();
    }

    /// <summary>
    /// Above 2 seconds of life the base colour is set each frame; below that the colours alternate
    /// with a wait of lifeTime × 0.125, so at 2 s the blink step is 0.25 s and at 0.8 s it is 0.1
    /// s.
    /// </summary>
    IEnumerator UpdateColor()
    {
        while (true)
        {
            if (lifeTime > 2f)
            {
                domeRenderer.material.SetColor("_Color", baseColor);
                lightGlowRenderer.material.SetColor("_TintColor", baseColor);
                yield return new WaitForEndOfFrame();
            }
            else
            {
                domeRenderer.material.SetColor("_Color", alertColor ? blinkColor : baseColor);
                lightGlowRenderer.material.SetColor("_TintColor", alertColor ? blinkColor : baseColor);
                alertColor = !alertColor;
                yield return new WaitForSeconds(lifeTime * 0.125f);
            }
        }
    }

    /// <summary>
    /// Enables the dome only after the delay, then swings the attachments from 0 to -90 degrees
    /// pitch over about a third of a second before starting the beam with the dome diameter as its
    /// range.
    /// </summary>
    IEnumerator ActivationSequence(float time)
    {
        while (time > 0f)
        {
            time -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        isEnabled = true;

        float attachmentState = 0f;
        while(attachmentState < 1f)
        {
            for(int i=0;i<attachments.Length;i++)
                attachments[i].localRotation = Quaternion.Euler(-attachmentState * 90f, -180f, -180f);
            attachmentState += Time.deltaTime * 3f;
            yield return null;
        }
        beamEffect.requireRaycastHit = false;
        beamEffect.maxRange = diameter;
        beamEffect.alwaysPositiveY = true;
        beamEffect.Play();
        MasterAI.Instance.GateDome_DropArtillery();
    }
}
