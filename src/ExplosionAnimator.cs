/*
 * Drives a one-shot explosion effect. PlayAnimation resets rotation, picks random time and curve
 * offsets, and restarts the Animate coroutine. Each frame, Animate samples the animation curves by
 * normalized progress to set shader properties, scale and upward drift. It stops once progress
 * passes 1, and SetMasterScale multiplies every scale sample.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExplosionAnimator : MonoBehaviour
{
    private float masterScale = 1.0f;
    public float loopduration = 1.0f;
    public float animationSpeed = 1.0f;

    private float state = 0.0f;
    private float animationTimer = 0.0f;

    public AnimationCurve fade;
    public AnimationCurve displacement;

    public AnimationCurve scale;
    public AnimationCurve rangeX;
    public AnimationCurve rangeY;

    public AnimationCurve motionY;

    Renderer renderer;

    float timeOffset = 0;
    float rangeOffset = 0;

    Transform parent;

    /// <summary>
    /// The value takes effect on the next frame Animate runs, multiplying the scale curve sample.
    /// </summary>
    public void SetMasterScale(float splashRadius)
    {
        masterScale = splashRadius;
    }

    // Use this for initialization
    void Start()
    {
        renderer = GetComponent<Renderer>();
        // Starts at zero scale, so the object stays invisible until Animate sets a scale from the
        // curve.
        transform.localScale = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void PlayAnimation(Vector3 position)
    {
        if (!renderer)
        {
            renderer = GetComponent<Renderer>();
        }

        transform.rotation = Quaternion.Euler(0, 0, 0);

        // Stopping any running Animate first keeps two coroutines from writing the same material
        // and transform on a replay.
        StopAllCoroutines();
        // Random phase, so explosions started together do not cycle their colour channels in step.
        timeOffset = Random.Range(-1000f, 1000f);
        // Shifts only the range and fade curve samples; an offset of 0.1 at state 0.5 reads those
        // curves at 0.6.
        rangeOffset = Random.Range(-0.2f, 0.2f);
        StartCoroutine(Animate());
    }

    IEnumerator Animate()
    {

        state = 0.0f;
        animationTimer = Random.Range(0, 10000f);
        transform.localPosition = Vector3.zero;

        // state is normalized progress; at animationSpeed 2 it passes 1 after about half a second.
        while (state <= 1)
        {
            state += Time.deltaTime * animationSpeed;
            animationTimer += Time.deltaTime;
            renderer.material.SetVector("_Range", new Vector4(rangeX.Evaluate(state + rangeOffset), rangeY.Evaluate(state + rangeOffset), 0, 0));
            renderer.material.SetFloat("_ClipRange", fade.Evaluate(state + rangeOffset));
            transform.localScale = Vector3.one * scale.Evaluate(state) * masterScale;
            // motionY is read as an upward speed in units per second, hence the multiply by
            // deltaTime.
            transform.position += Vector3.up * motionY.Evaluate(state) * Time.deltaTime;

            // The three waves are a third of a cycle apart, so their sines cancel and s1+s2+s3 is
            // always 0.75. At phase 0 they are 0.25, 0.683 and -0.183, which normalize to 0.333,
            // 0.911 and -0.244.
            float s1 = Mathf.Sin(((Time.time + timeOffset) / loopduration) * 2 * Mathf.PI) * 0.5f + 0.25f;
            float s2 = Mathf.Sin((((Time.time + timeOffset) / loopduration) + 0.333333333f) * 2 * Mathf.PI) * 0.5f + 0.25f;
            float s3 = Mathf.Sin((((Time.time + timeOffset) / loopduration) + 0.666666666f) * 2 * Mathf.PI) * 0.5f + 0.25f;
            float sum = 1 / (s1 + s2 + s3);
            s1 *= sum;
            s2 *= sum;
            s3 *= sum;
            renderer.material.SetVector("_ChannelFactor", new Vector4(s1, s2, s3, 0));


            renderer.material.SetFloat("_Displacement", displacement.Evaluate(state));
            yield return new WaitForEndOfFrame();
        }
        yield return null;

    }
}
