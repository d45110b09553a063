using UnityEngine;

/// <summary>
/// Switches a small light effect on and off: every Light and Renderer under this object (the
/// lamp glow and its light mesh) follows the state.
/// </summary>
public class VertexLightController : MonoBehaviour
{
    public void SetState(bool on)
    {
        Light[] lights = GetComponentsInChildren<Light>(true);
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = on;
        }

        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = on;
        }
    }
}
