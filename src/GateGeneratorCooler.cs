/*
 * Runs one cooling vent that slides between a lowered and a raised height through a coroutine
 * state machine. Rise starts a fully lowered vent upward; once up its hit detector is enabled for
 * upTime seconds, then it lowers again and disables it. Damage reduces health, and at zero the
 * vent is destroyed, its effects stop, any owning generator and energy station are told to drop
 * their shield, and the AI threat is maximised.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class GateGeneratorCooler : MonoBehaviour, iDestroyableObject
{
    private enum CoolerUnitStatus
    {
        Down,
        GoingUp,
        GoingDown,
        Up
    }

    public Transform coolerUnit;
    private CoolerUnitStatus status;
    public float moveSpeed = 10f;
    public float upTime = 5f;
    public float downHeight = -2f;
    public float upHeight = 1f;
    public float health = 1f;

    public Explosion onDestroyedExplosion;

    public ParticleSystem onDamageParticles, onDestroyedParticles, ventParticles;

    public GateGenerator owner;
    public EnergyStation energyStation;
    public ParticleSystem warningLightEffect;

    public Collider hitDetector;
    public VertexLightController light;

    private GameObject spacerObject;

    void Start()
    {
        StartCoroutine(UpdateCoolerUnit());
        // StartCoroutine runs to its first yield at once, so the first pass sees the default Down
        // state; from the next frame the vent moves to its lowered height.
        status = CoolerUnitStatus.GoingDown;
        
        if(light)
        {
            light.SetState(false);
            light.transform.localScale = Vector3.one;
        }
    }

    void Update()
    {
        // The spacer is removed once city generation has succeeded.
        if (spacerObject && MapGenerator.CityGenerator.success)
            DestroyImmediate(spacerObject);
    }

    public void CreateSpacer()
    {
        spacerObject = new GameObject("Spacer");
        spacerObject.AddComponent<SphereCollider>().radius = 2f;
    }

    public void Rise()
    {
        if (health <= 0)
            return;

        // Ignored while the vent is moving or already up.
        if (status == CoolerUnitStatus.Down)
            status = CoolerUnitStatus.GoingUp;
    }

    private IEnumerator UpdateCoolerUnit()
    {
        while (true)
        {
            switch(status)
            {
                case CoolerUnitStatus.Down:
                    break;
                case CoolerUnitStatus.GoingUp:
                    if(warningLightEffect)
                    {
                        if (!warningLightEffect.isPlaying)
                            warningLightEffect.Play();
                    }

                    if (light)
                        light.SetState(true);

                    coolerUnit.transform.localPosition = Vector3.MoveTowards(coolerUnit.transform.localPosition, Vector3.up * upHeight, moveSpeed * Time.deltaTime);
                    // MoveTowards stops exactly at the target, so this test passes on the frame
                    // the vent arrives.
                    if (coolerUnit.localPosition.y >= upHeight)
                    {
                        hitDetector.enabled = true;
                        status = CoolerUnitStatus.Up;
                        ventParticles.Play();
                    }
                    break;

                case CoolerUnitStatus.Up:
                    // The state is switched before the wait, so after upTime seconds the next pass
                    // starts lowering; continue skips the end-of-frame yield.
                    status = CoolerUnitStatus.GoingDown;
                    yield return new WaitForSeconds(upTime);
                    continue;

                case CoolerUnitStatus.GoingDown:
                    if (ventParticles.isPlaying)
                        ventParticles.Stop();
                    if (light)
                        light.SetState(false);
                    if (warningLightEffect)
                    {
                        if (warningLightEffect.isPlaying)
                            warningLightEffect.Stop();
                    }

                    coolerUnit.transform.localPosition = Vector3.MoveTowards(coolerUnit.transform.localPosition, Vector3.up * downHeight, moveSpeed * Time.deltaTime);
                    // The hit detector is disabled only once fully lowered, so the vent can still
                    // be hit on the way down.
                    if (coolerUnit.localPosition.y <= downHeight)
                    {
                        hitDetector.enabled = false;
                        status = CoolerUnitStatus.Down;
                    }
                    break;
            }
            
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Ignores hits without a sender or after death; the hit that takes health to zero or below
    /// calls OnDestroyed once.
    /// </summary>
    public void TakeDamage(float d, PlayerController sender, Vector3 hitPoint, float f = 0)
    {
        if (!sender)
            return;

        if (health <= 0)
            return;

        onDamageParticles.transform.position = hitPoint;
        onDamageParticles.Play();

        health -= d;
        if (health <= 0)
        {
            OnDestroyed();
        }
    }

    private void OnDestroyed()
    {
        if (ventParticles.isPlaying)
            ventParticles.Stop();
        if (warningLightEffect)
        {
            if (warningLightEffect.isPlaying)
                warningLightEffect.Stop();
        }
        if (light)
            light.SetState(false);

        // Destroy takes effect at frame end, so the next line can still read the unit's position.
        Destroy(coolerUnit.gameObject);
        onDestroyedExplosion.Explode(coolerUnit.transform.position);
        onDestroyedParticles.Play();

		ProjectileHitVFXManager.instance.Get((int)ProjectileHitVFXManager.HitType.VFX_Impact_FxBreakingGlass, 1f, transform.position + Vector3.up * 0.2f).gameObject.SetActive(true);
        // Stops the movement coroutine so it no longer touches the removed unit.
        StopAllCoroutines();
        if (owner)
            owner.OnDisableShield();
        if (energyStation)
            energyStation.OnDisableShield();

        MasterAI.Instance.MaximizeThreat();

        GetComponent<CapsuleCollider>().enabled = false;
    }
}
