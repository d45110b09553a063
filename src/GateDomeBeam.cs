/*
 * Draws a lightning line from this object to a target point that eases toward a spot 100 units
 * above it, keeping particles on that point. Begin shows the line, starts retargeting and plays
 * particles; End hides the line and stops both. Each entry point sets up the LineRenderer on first
 * use, so they work in any order. Update rebuilds the bolt every frame, curving it through a point
 * beamCurveHeight above this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class GateDomeBeam : MonoBehaviour
{
    public Transform dome;
    public float radius;
    public int vertexCount = 10;
    public float random = 0.1f;
    public float rangeMultiplier = 3f;
    public float beamCurveHeight = 32f;

    private Vector3 nextTarget;
    private Vector3 targetPosition;
    private LineRenderer lineRenderer;

    public ParticleSystem beamParticles;
    public LightningBolt beamRenderer;

    void Start()
    {

    }

    void Update()
    {
        if (!lineRenderer)
        {
            lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.SetVertexCount(vertexCount);
            lineRenderer.useWorldSpace = true;
        }

        // Eases toward the latest target at a rate of 25 × deltaTime, so jumps in target are
        // smoothed over a few frames.
        targetPosition = Vector3.Lerp(targetPosition, nextTarget, Time.deltaTime * 25f);

        beamParticles.transform.position = targetPosition;

        beamRenderer.Reset();
        beamRenderer.targetPoint = targetPosition;
        beamRenderer.controlPoint = transform.position + Vector3.up * beamCurveHeight;
        beamRenderer.lineRenderer = lineRenderer;
    }

    public void Begin()
    {
        if (!lineRenderer)
        {
            lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.SetVertexCount(vertexCount);
            lineRenderer.useWorldSpace = true;
        }

        lineRenderer.enabled = true;
        StartCoroutine(UpdateTargetPosition());
        beamParticles.Play();
    }

    public void End()
    {
        if (!lineRenderer)
        {
            lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.SetVertexCount(vertexCount);
            lineRenderer.useWorldSpace = true;
        }

        lineRenderer.enabled = false;
        StopAllCoroutines();
        beamParticles.Stop();
    }

    private IEnumerator UpdateTargetPosition()
    {
        while (true)
        {
            if (dome)
            {
                nextTarget = transform.position + Vector3.up * 100f;
                // The absolute value only matters when this object sits more than 100 units below
                // zero, and then flips the target above it.
                nextTarget.y = Mathf.Abs(nextTarget.y);
                // Without a dome the loop just yields each frame and the target stays where it
                // was.
                yield return new WaitForSeconds(Random.Range(0.5f, 2f));
            }
            yield return null;
        }
    }
}
