using UnityEngine;

/// <summary>
/// A light drawn as a mesh (a glow on the ground) instead of a real light. Its brightness is the
/// "_Intensity" of its material: internal_intensity as made, actualIntensity as shown now.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class LightMesh : MonoBehaviour
{
    [Tooltip("Reach of the light on the ground")]
    public float radius = 5f;
    [Tooltip("Intensity the light is made with")]
    public float internal_intensity = 1f;

    public float actualIntensity { get; private set; }

    private MeshRenderer meshRenderer;

    private MeshRenderer Renderer
    {
        get
        {
            if (!meshRenderer)
                meshRenderer = GetComponent<MeshRenderer>();
            return meshRenderer;
        }
    }

    /// <summary>
    /// The renderer's shared material; give a light a copy to change only that light.
    /// </summary>
    public Material material
    {
        get { return Renderer.sharedMaterial; }
        set { Renderer.sharedMaterial = value; }
    }

    void Awake()
    {
        SetIntensity(internal_intensity);
    }

    /// <summary>
    /// Shows the light at the given intensity; internal_intensity stays as it is.
    /// </summary>
    public void SetIntensity(float intensity)
    {
        actualIntensity = intensity;
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        Renderer.GetPropertyBlock(block);
        block.SetFloat("_Intensity", intensity);
        Renderer.SetPropertyBlock(block);
    }
}
