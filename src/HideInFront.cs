/*
 * Moves every child renderer between two layers looked up by name, depending on which way the
 * object faces and how far it lies from the lowest player position.
 */
using UnityEngine;

/// <summary>
/// Hides the object based on which direction it is visible from
/// </summary>
public class HideInFront : MonoBehaviour
{

    public float visibleDirection;

    private float hideThreshold = 8f;
    public string visibleLayerName = "Default";
    public string hiddenLayerName = "InvisibleLevelGeometry";
    private int visibleLayer;
    private int hiddenLayer;
    private int currentLayer;

    private bool isVisible;

    private Renderer[] renderers;

    public Vector3 normal { get; set; }


    void Start()
    {
        visibleLayer = LayerMask.NameToLayer(visibleLayerName);
        hiddenLayer = LayerMask.NameToLayer(hiddenLayerName);

        renderers = GetComponentsInChildren<Renderer>();

        // 1 when forward points along -Z, 0 when sideways, -1 along +Z.
        visibleDirection = Vector3.Dot(transform.forward, new Vector3(0, 0, -1));

        SetVisible(true);
    }

    void Update()
    {

    }

    void UpdateVisibility()
    {
        var lowestPos = Singleton<Game>.Instance.LowestPlayerPosition;
        // Example: with visibleDirection 1 it stays visible while z + 12 exceeds the lowest
        // player's z; at -0.25 or below it is always hidden.
        SetVisible(visibleDirection > -0.25f && transform.position.z + (visibleDirection + 0.5f) * hideThreshold > lowestPos.z);
    }

    void SetVisible(bool visible)
    {
        // isVisible starts false, so the SetVisible(true) call in Start does apply the visible
        // layer.
        if (visible == isVisible)
        {
            return;
        }

        currentLayer = visible ? visibleLayer : hiddenLayer;
        isVisible = visible;


        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].gameObject.layer = currentLayer;
        }
    }
}
