/*
 * Drives a heat-distortion effect. PlayAnimation restarts the Animate coroutine, which enables the
 * renderer and, as normalized progress rises to 1, sets the shader's _BumpAmt from the fade curve
 * times distortStrength and the object's scale from the scale curve, then hides the renderer.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class HeatDistortAnimator : MonoBehaviour
{
    public float loopduration = 1.0f;
    public float animationSpeed = 1.0f;
    [Range(0.0f, 128.0f)]
    public float distortStrength = 128;

    private float state = 0.0f;
    private float animationTimer = 0.0f;

    public AnimationCurve fade;
    public AnimationCurve scale;

    Renderer renderer;

    float timeOffset = 0;
    float rangeOffset = 0;

    Transform parent;

    // Use this for initialization
    void Start()
    {
        renderer = GetComponent<Renderer>();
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

        // Stopping the previous run prevents two coroutines from driving the same material after a
        // replay.
        StopAllCoroutines();
        timeOffset = Random.Range(-1000f, 1000f);
        rangeOffset = Random.Range(-0.2f, 0.2f);
        StartCoroutine(Animate());
        // StartCoroutine runs Animate up to its first yield at once, which zeroes localPosition;
        // assigning position afterwards makes the passed position stick.
        transform.position = position;
    }

    IEnumerator Animate()
    {
        renderer.enabled = true;
        state = 0.0f;
        animationTimer = Random.Range(0, 10000f);
        transform.localPosition = Vector3.zero;

        while (state <= 1)
        {
            state += Time.deltaTime * animationSpeed;
            animationTimer += Time.deltaTime;
            // With distortStrength 128 and a fade sample of 0.5, _BumpAmt becomes 64.
            renderer.material.SetFloat("_BumpAmt", fade.Evaluate(state) * distortStrength);
            transform.localScale = Vector3.one * scale.Evaluate(state);

            yield return new WaitForEndOfFrame();
        }
        // Hidden once finished; the next PlayAnimation re-enables it at the start of Animate.
        renderer.enabled = false;

        yield return null;
    }
}
