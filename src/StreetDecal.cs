using UnityEngine;

/// <summary>
/// A flat decal (paint, cracks, manholes ...) that the city generator lays on the streets of a
/// biome. A decal keeps a round space free around it: it is removed where it would lie on another
/// decal or a prop.
/// </summary>
public class StreetDecal : MonoBehaviour
{
    [Range(0f, 1f)]
    [Tooltip("Chance that a drawn decal is kept")]
    public float frequency = 0.5f;
    [EnumFlag]
    public LevelProp.LevelPropPlacementType placementMode = LevelProp.LevelPropPlacementType.Street;
    [Tooltip("Added to the distance from the street centre line, in world units")]
    public float offset = 0f;
    [Tooltip("Min & max uniform scale")]
    public Vector2 scaleRange = Vector2.one;
    [Tooltip("Radius of the free space, before scaling")]
    public float spacing = 1f;

    private SphereCollider spacer;

    /// <summary>
    /// Adds the free space as a sphere on the PropSpacer layer, so that decals and props placed
    /// later find it. Call it after the decal has its final position and scale.
    /// </summary>
    public void GenerateSpacer()
    {
        GameObject go = new GameObject("Spacer");
        go.layer = LayerMask.NameToLayer("PropSpacer");
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        spacer = go.AddComponent<SphereCollider>();
        spacer.radius = spacing;
    }

    /// <summary>
    /// False when the free space overlaps another decal's or a prop's space.
    /// </summary>
    public bool TestSpacing()
    {
        int layerMask = 1 << LayerMask.NameToLayer("PropSpacer") | 1 << LayerMask.NameToLayer("AIPathfindingBlock");
        Collider[] hits = Physics.OverlapSphere(transform.position, spacing * transform.localScale.x, layerMask);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i] != spacer)
            {
                return false;
            }
        }
        return true;
    }
}
