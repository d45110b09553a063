using UnityEngine;

/// <summary>
/// Jagged bolt drawn on a LineRenderer from this transform to targetPoint, bent through
/// controlPoint. It is drawn every frame while active, and hidden between Stop and Play.
/// </summary>
public class LightningBolt : MonoBehaviour
{
    public Vector3 targetPoint;
    public Vector3 controlPoint;
    public LineRenderer lineRenderer;

    [Tooltip("Number of points along the bolt")]
    public int vertexCount = 12;
    [Tooltip("Largest sideways offset of a point from the curve")]
    public float jitter = 0.3f;

    bool isStopped;

    void Awake()
    {
        if (!lineRenderer)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
    }

    public void Play()
    {
        isStopped = false;
        Reset();
        if (lineRenderer)
        {
            lineRenderer.enabled = true;
        }
    }

    public void Stop()
    {
        isStopped = true;
        if (lineRenderer)
        {
            lineRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Starts the bolt over as a straight one: the control point goes to the middle of the bolt.
    /// </summary>
    public void Reset()
    {
        controlPoint = Vector3.Lerp(transform.position, targetPoint, 0.5f);
    }

    void LateUpdate()
    {
        if (isStopped || !lineRenderer)
        {
            return;
        }

        Vector3 start = transform.position;
        lineRenderer.useWorldSpace = true;
        lineRenderer.positionCount = vertexCount;

        for (int i = 0; i < vertexCount; i++)
        {
            float t = (float)i / (vertexCount - 1);
            // Quadratic bezier from start through controlPoint to targetPoint; both ends stay put.
            Vector3 point = (1 - t) * (1 - t) * start + 2 * (1 - t) * t * controlPoint + t * t * targetPoint;
            if (i > 0 && i < vertexCount - 1)
            {
                point += Random.insideUnitSphere * jitter;
            }
            lineRenderer.SetPosition(i, point);
        }
    }
}
