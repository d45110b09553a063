/*
 * Laser-sight visuals. The base LaserSight also runs in edit mode: it calls UpdateRenderer on
 * enable and every Update, and UpdateColor on Start and SetColor, and subclasses fill in these
 * hooks. Rays go along transform.right. EbolaSight draws two lines angled toward -forward and
 * +forward. FlechetteSight tints a plane's material. RailgunSight draws parallel lines offset
 * along forward that widen and darken as angle grows. SingleLaser draws one line to the first hit
 * and moves an optional point marker there.
 */
using System;
using UnityEngine;

public class EbolaSight : LaserSight
{
    public LineRenderer[] lines;

    public override void UpdateRenderer()
    {
        // Layers 2, 12 and 14 are excluded by a mask built here, not taken from the inherited
        // raycastMask field.
        int raycastMask = ~(1<<14|1<<12|1<<2);
        Vector3 sum = Vector3.zero;

        for (int i = 0; i < 2; i++)
        {
            Vector3 direction = Vector3.Lerp(transform.right, transform.forward * (i == 0 ? -1 : 1), angle / 90.0f);
            // Fades from color to the same color at endAlpha opacity. The lines array needs at
            // least two entries.
            lines[i].SetColors(color, new Color(color.r, color.g, color.b, endAlpha));
            lines[i].SetVertexCount(2);
            lines[i].SetPosition(0, transform.position);

            if (this.raycast)
            {
                RaycastHit hit;
                if (Physics.Raycast(new Ray(transform.position, direction), out hit, length, raycastMask))
                {
                    if (i < 2) { sum += hit.point; }
                    lines[i].SetPosition(1, hit.point);
                }
                else
                {
                    if (i < 2) { sum += transform.position + direction * length; }
                    lines[i].SetPosition(1, transform.position + direction * length);
                }
            }
            else
            {
                if (i < 2) { sum += transform.position + direction * length; }
                lines[i].SetPosition(1, transform.position + direction * length);
            }
        }
    }
}
public class FlechetteSight : LaserSight
{
    public MeshRenderer planeRenderer;

    protected override void Start()
    {
        // In play mode, reading .material gives this renderer its own material copy, so the tint
        // does not change other sights that share the asset.
        if (Application.isPlaying) // set instance color
        {
            var mat = planeRenderer.material;
            mat.SetColor("_TintColor", color);
            planeRenderer.material = mat;
        }
        base.Start();
    }


    public override void UpdateColor()
    {
        // In play mode sharedMaterial is the copy assigned in Start; in edit mode it is the shared
        // asset itself.
        planeRenderer.sharedMaterial.SetColor("_TintColor", color);
    }
}
/// <summary>
/// ExecuteInEditMode makes Start, Update and OnEnable run in the editor, so the sight previews
/// without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class LaserSight : MonoBehaviour
{
    //The length of the laser sight (0 to infinity)
    public float length = 1;

    //The base color and the end color of the laser
    public Color color = Color.white;

    //How transparent the end of the laser becomes (0 to 1)
    [Range(0, 1)]
    public float endAlpha;

    //The angle of the uncharged lines
    [Range(0, 360)]
    public float angle;

    //How much the laser is charged (0 to 1)
    [Range(0, 1)]
    public float charge;

    //The layer mask for raycasting
    public LayerMask raycastMask;

    //Whether or not the laser is raycasted or stops at length
    public bool raycast = true;

    protected virtual void Start()
    {
        UpdateColor();
    }

    protected virtual void Update()
    {
        UpdateRenderer();
    }

    public virtual void UpdateRenderer()
    {
    }

    public void SetColor(Color color)
    {
        this.color = color;
        UpdateColor();
    }

    public virtual void UpdateColor()
    {
    }

    protected virtual void OnEnable()
    {
        UpdateRenderer();
    }

    protected virtual void OnDisable()
    {
    }
}

public class RailgunSight : LaserSight
{
    public LineRenderer[] lineRenderers;

    public float maxSpread = 1.0f;

    protected override void Start()
    {
        // Start forces full spread, which also gives the darkest color and the widest lines.
        angle = 45.0f;
        base.Start();
    }

    public override void UpdateRenderer()
    {
        for (int i = 0; i < lineRenderers.Length; i++)
        {
            float spread = Mathf.Clamp01(angle / 45.0f) * maxSpread * (i - 0.5f) * 2.0f;
            Ray ray = new Ray(transform.position + transform.forward * spread, transform.right);

            RaycastHit hit;
            // Unlike the other sights, this one uses the inspector raycastMask field.
            if (raycast && Physics.Raycast(ray, out hit, length, (int)raycastMask))
            {
                SetParticles(hit.point, i);
            }
            else
            {
                SetParticles(ray.origin + ray.direction * length, i);
            }

            lineRenderers[i].SetPosition(0, transform.position + transform.forward * spread);

            // Darkens toward black by the square root of the angle fraction: angle 11.25 gives
            // 0.25, whose root 0.5 makes the line half-way to black.
            lineRenderers[i].SetColors(Color.Lerp(color, Color.black, Mathf.Pow(Mathf.Clamp01(angle / 45.0f), 0.5f)), Color.Lerp(color, Color.black, Mathf.Pow(Mathf.Clamp01(angle / 45.0f), 0.5f)));
            // Width grows from 0.1 at angle 0 to 2.1 at 45 and above.
            lineRenderers[i].SetWidth(Mathf.Clamp01(angle / 45.0f) * 2.0f + 0.1f, Mathf.Clamp01(angle / 45.0f) * 2.0f + 0.1f);
        }
    }

    void SetParticles(Vector3 position, int i)
    {
        lineRenderers[i].SetPosition(1, position);
    }
}

public class SingleLaser : LaserSight
{
    LineRenderer line_;

    /// <summary>
    /// The LineRenderer is looked up once and cached.
    /// </summary>
    LineRenderer line
    {
        get
        {
            if (null == this.line_)
            {
                this.line_ = GetComponent<LineRenderer>();
            }
            return this.line_;
        }
    }

    public Transform point;

    protected override void Start()
    {
        if (null != point && Application.isPlaying)
        {
            // Detached so the marker can be placed freely in world space without following the
            // laser's transform.
            point.parent = null;
            var ps = point.GetComponent<ParticleSystem>();
            if (null != ps)
            {
                ps.startColor = color;
            }
        }
        UpdateRenderer();
    }

    protected override void Update()
    {
        line.SetPosition(0, this.transform.position);
        // In play mode colors are refreshed only by Start and UpdateColor, not here.
        if (!Application.isPlaying) // in the editor, we want the user to see as much as possible so avoid raycasting.
        {
            UpdateRenderer();
        }
        if (raycast)
        {
            Raycast();
        }
        else
        {
            line.SetPosition(1, transform.position + transform.right * (length));

            if (null != point && Application.isPlaying)
            {
                point.gameObject.SetActive(false);
                point.position = transform.position + transform.right * (length);
            }
        }
    }

    public override void UpdateRenderer()
    {
        // The start color is 20% toward white. The end color's rgb is scaled by endAlpha as well
        // as its alpha, so endAlpha 0.5 halves both.
        line.SetColors(Color.Lerp(color, Color.white, 0.2f), new Color(color.r * endAlpha, color.g * endAlpha, color.b * endAlpha, endAlpha));
        line.SetVertexCount(2);
        line.SetPosition(0, this.transform.position);
        if (raycast)
        {
            Raycast();
        }
        else
        {
            line.SetPosition(1, transform.position + transform.right * (length));
        }
    }

    public override void UpdateColor()
    {
        line.SetColors(Color.Lerp(color, Color.white, 0.2f), new Color(color.r * endAlpha, color.g * endAlpha, color.b * endAlpha, endAlpha));
    }

    protected void Raycast()
    {
        // Layers 2, 12, 14, 19 and 25 are excluded by a fixed mask, not by the inherited
        // raycastMask field.
        int raycastMask = ~(1<<25|1<<19|1<<14|1<<12|1<<2);
        RaycastHit hit;
        if (Physics.Raycast(new Ray(transform.position, transform.right), out hit, length, raycastMask))
        {
            line.SetPosition(1, hit.point);

            if (null != point && Application.isPlaying)
            {
                // The marker is shown only on a hit; with no hit it is hidden at full length.
                point.gameObject.SetActive(true);
                point.position = hit.point;
            }
        }
        else
        {
            line.SetPosition(1, transform.position + transform.right * (length));
            if (null != point && Application.isPlaying)
            {
                point.gameObject.SetActive(false);
                point.position = transform.position + transform.right * (length);
            }
        }
    }
}
