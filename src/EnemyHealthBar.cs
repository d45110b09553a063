/*
 * Drives a shader fill on the attached renderer: SetHealth divides h by baseHealth and writes the
 * ratio to _FillAmount on a lazily cached material instance.
 */
using UnityEngine;

public class EnemyHealthBar : MonoBehaviour
{
    public float baseHealth = 1f;

    Material material;

    Renderer renderer;

    public void SetHealth(float h)
    {
        if(null == material)
        {
            renderer = GetComponent<Renderer>();
            material = renderer.material;
        }
        material.SetFloat("_FillAmount", h / baseHealth);
        if(renderer) renderer.material = material;
    }
}
