using UnityEngine;

/// <summary>
/// Blood splatter particles that follow an enemy: a burst per hit and a steady emission rate that
/// can fade to a new rate.
/// </summary>
public class Splatter : MonoBehaviour
{
    public Transform followTransform;
    public ParticleSystem particles;

    float emissionRate;
    float targetEmissionRate;
    float fadeSpeed;

    void Awake()
    {
        if (!particles)
        {
            particles = GetComponentInChildren<ParticleSystem>();
        }
    }

    void LateUpdate()
    {
        if (followTransform)
        {
            transform.position = followTransform.position;
        }

        if (emissionRate != targetEmissionRate)
        {
            emissionRate = Mathf.MoveTowards(emissionRate, targetEmissionRate, fadeSpeed * Time.deltaTime);
            ApplyEmission();
        }
    }

    /// <summary>
    /// Sets the emission rate (particles per second) at once.
    /// </summary>
    public void SetEmission(float rate)
    {
        emissionRate = rate;
        targetEmissionRate = rate;
        ApplyEmission();
    }

    /// <summary>
    /// Fades the emission rate from its current value to rate over fade seconds.
    /// </summary>
    public void SetEmission(float rate, float fade)
    {
        targetEmissionRate = rate;
        fadeSpeed = Mathf.Abs(emissionRate - rate) / fade;
    }

    /// <summary>
    /// Emits a burst of amount particles.
    /// </summary>
    public void Play(float amount)
    {
        particles.Emit(Mathf.CeilToInt(amount));
    }

    void ApplyEmission()
    {
        var emission = particles.emission;
        emission.rateOverTime = emissionRate;
    }
}
