/*
 * Cycles a renderer material's _ChannelFactor through three sine waves, each a third of a loop
 * apart, with one full cycle every loopDuration seconds.
 */
using UnityEngine;

public class PlasmaAnimator : MonoBehaviour
{
    private Renderer renderer;

    public float loopDuration = 1.0f;

    private float r, g, b;
    private float correction;

    void Start()
    {
        renderer = GetComponent<Renderer>();
    }

    void Update()
    {
        r = Mathf.Sin(Time.time / loopDuration * Mathf.PI * 2f) * 0.5f + 0.25f;
        g = Mathf.Sin((Time.time / loopDuration + 1f/3f) * Mathf.PI * 2f) * 0.5f + 0.25f;
        b = Mathf.Sin((Time.time / loopDuration + 2f/3f) * Mathf.PI * 2f) * 0.5f + 0.25f;

        // The three sines sum to zero, so r+g+b is 0.75 and this factor is 4/3, up to rounding.
        correction = 1f / (r + g + b);

        r *= correction;
        g *= correction;
        b *= correction;
        
        renderer.material.SetVector("_ChannelFactor", new Vector4(r, g, b, 0));
    }
}
