/*
 * Plays a pooled item marker: a vertical line that shrinks from startHeight to the ground when an
 * item appears, or grows from the ground to startHeight when it goes, while its top colour fades
 * to black and the first particle system plays. Both coroutines write the shared height and
 * currentColor fields, so running both at once makes them fight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerupInstantiateEffect : Poolable
{
    public Color color = Color.white;
    public float startHeight = 12;
    public float pointerFadeSpeed = 8;

    Color currentColor;
    float height;

    public LineRenderer pointerLine;
    public ParticleSystem[] particleSystems;

    public void OnInstantiateEffect(Vector3 position) {
        transform.position = position;
        StartCoroutine(UpdateInstantiateEffect());
    }
    public void OnDestroyEffect(Vector3 position) {
        transform.position = position;
        StartCoroutine(UpdateDestroyEffect());
    }

    IEnumerator UpdateInstantiateEffect() {
        pointerLine.SetColors(Color.black, color);
        // Local space makes the line follow the transform that was just moved to the given
        // position.
        pointerLine.useWorldSpace = false;
        pointerLine.SetPosition(0, Vector3.up * startHeight);
        pointerLine.SetPosition(1, Vector3.zero);
        height = startHeight;
        // Every system takes the colour, but only the first one is played here.
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].startColor = color;
        }
        currentColor = color;

        particleSystems[0].Play();
        // Lerp toward 0 only nears zero, so once a step no longer changes height it is snapped to
        // 0 and the loop ends. A pointerFadeSpeed of 0 keeps it running forever.
        while (height > 0)
        {
            // With speed 8 at 60 fps t is about 0.13, so a height of 12 drops to about 10.4 on the
            // first frame.
            float t = Time.deltaTime * pointerFadeSpeed;
            float next = Mathf.Lerp(height, 0, t);
            height = (t > 0 && next == height) ? 0 : next;
            // The colour fades at the same rate but has no snap, so it stops wherever it is when
            // the height reaches zero.
            currentColor = Color.Lerp(currentColor, Color.black, Time.deltaTime * pointerFadeSpeed);
            pointerLine.SetPosition(0, Vector3.up * height);
            pointerLine.SetColors(Color.black, currentColor);

            yield return null;
        }
    }
    IEnumerator UpdateDestroyEffect() {
        pointerLine.SetColors(Color.black, color);
        pointerLine.useWorldSpace = false;
        pointerLine.SetPosition(0, Vector3.up * 0);
        pointerLine.SetPosition(1, Vector3.zero);
        height = 0;
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].startColor = color;
        }
        currentColor = color;

        particleSystems[0].Play();
        // As in the spawn effect, Lerp gets ever closer to startHeight, so once a step no longer
        // changes height it is snapped to startHeight.
        while (height < startHeight)
        {
            float t = Time.deltaTime * pointerFadeSpeed;
            float next = Mathf.Lerp(height, startHeight, t);
            height = (t > 0 && next == height) ? startHeight : next;
            currentColor = Color.Lerp(currentColor, Color.black, Time.deltaTime * pointerFadeSpeed);
            pointerLine.SetPosition(0, Vector3.up * height);
            pointerLine.SetColors(Color.black, currentColor);

            yield return null;
        }
    }
}
