/*
 * Breaks an object into pieces on demand. Explode always places a ground air-current effect; under
 * the Cartoon or default gore setting that is all. Otherwise it plays a detached particle system
 * and spawns pooled pieces from every giblet pack, flinging them upward with random spin,
 * optionally setting them on fire or bleeding, disabling their colliders after 4 seconds and
 * returning them to the pool after 5. Start swaps in a particle system built from the enemy
 * controller's prefab when one is attached.
 */
using UnityEngine;
using System.Collections;

public class GibletExplosion : MonoBehaviour
{
    public float explosionPower = 4f;

    [HideInInspector]
    public Vector3 externalDirection = Vector3.zero;

    public bool bleed = false;

    /// <summary>
    /// The range reaches below zero so the probability sum can go negative, where the test can
    /// never pass even if Random.value returns exactly 0.
    /// </summary>
    [Range(-0.01f, 1f)]
    public float setGibletsOnFireProbability = 0f;
    [HideInInspector]
    public float externalFireProbability = 0f;

    public ParticleSystem particleSystem;
    public GibletPack[] giblets;

    private void Start()
    {
        EnemyController controller = GetComponent<EnemyController>();
        if (controller)
        {
            particleSystem = Instantiate(controller.onDestroyVisualsPrefab).GetComponent<ParticleSystem>();
        }
    }

    public void Explode()
    {
        // The enum's zero value is treated the same as Cartoon.
        if (Settings.current.goreType == GoreType.Cartoon || Settings.current.goreType == default(GoreType))
        {
            ProjectileHitVFX vfx1 = ProjectileHitVFXManager.instance.Get((int)ProjectileHitVFXManager.HitType.VFX_Impact_FxAirCurrentAttachedGround);
            vfx1.transform.position = transform.position;
            vfx1.gameObject.SetActive(true);
        }
        else
        {
            ProjectileHitVFX vfx1 = ProjectileHitVFXManager.instance.Get((int)ProjectileHitVFXManager.HitType.VFX_Impact_FxAirCurrentAttachedGround);
            vfx1.transform.position = transform.position;
            vfx1.gameObject.SetActive(true);

            if (particleSystem)
            {
                // Detached so the particles stay where they were played if this object moves or is
                // removed.
                particleSystem.transform.parent = null;
                particleSystem.transform.position = transform.position + Vector3.up;
                particleSystem.Play();
            }

            System.Collections.Generic.List<GameObject> pieces = new System.Collections.Generic.List<GameObject>();
            foreach(GibletPack pack in giblets)
            {
                pack.GetObjects(pieces);
            }

            foreach (GameObject piece in pieces)
            {
                if (null == piece)
                    continue;

                GameObject giblet = Pool.Instantiate(piece);

                // The chances add up: 0.2 from this component plus 0.3 from outside sets about
                // half the pieces on fire.
                if (Random.value <= setGibletsOnFireProbability + externalFireProbability)
                {
                    ProjectileHitVFX fireVFX = ProjectileHitVFXManager.instance.Get((int)ProjectileHitVFXManager.HitType.Effect_Fire);
                    fireVFX.transform.position = giblet.transform.position;
                    fireVFX.targetTransform = giblet.transform;
                    fireVFX.gameObject.SetActive(true);
                }
                if (bleed)
                {
                    ProjectileHitVFX bloodVFX = ProjectileHitVFXManager.instance.Get((int)ProjectileHitVFXManager.HitType.Blood_Giblet);
                    bloodVFX.transform.position = giblet.transform.position;
                    bloodVFX.targetTransform = giblet.transform;
                    bloodVFX.gameObject.SetActive(true);
                }

                giblet.transform.position = transform.position + Vector3.up;
                giblet.transform.rotation = Random.rotation;
                Rigidbody body = giblet.GetComponent<Rigidbody>();
                // A random spread of radius explosionPower plus an upward push of 0.55 ×
                // explosionPower (2.2 for power 4), plus up to the full external direction; the
                // absolute y keeps every piece moving upward or level.
                Vector3 dir = Random.insideUnitSphere * explosionPower +  Vector3.up * explosionPower * 0.55f + externalDirection * Random.value;
                dir.y = Mathf.Abs(dir.y);
                body.velocity = dir;
                body.angularVelocity = Random.insideUnitSphere * 65f;

                Collider col = giblet.GetComponent<Collider>();
                col.enabled = true;

                // Collision is switched off after 4 seconds, one second before the piece returns
                // to the pool.
                Change.Property(col, Change.TargetProperty.Enabled, false, 4f);
                Pool.Destroy(giblet, 5f);
            }
        }
    }

    /// <summary>
    /// After t seconds, puts the particle system back under this object, one unit up.
    /// </summary>
    private IEnumerator ReturnParticleSystem(float t)
    {
        yield return new WaitForSeconds(t);
        if (particleSystem)
        {
            particleSystem.transform.parent = transform;
            particleSystem.transform.localPosition = Vector3.up;
        } 
    }
}
