using UnityEngine;

/// <summary>
/// A prop placed on a generated roof (vents, water tanks, antennas). placementMode tells where on
/// the roof it may go, rotationMode how it is turned there, and spacer is the box it needs free:
/// a BoxCollider on the prop's root, on the RoofProp layer, so placed props keep later ones away.
/// </summary>
public class RoofProp : MonoBehaviour
{
    [System.Flags]
    public enum PlacementMode
    {
        // Inside the roof, near an edge.
        Default = 1,
        // In the middle of the roof.
        Center = 2,
        // Near a roof corner.
        Corner = 4,
        // On the middle of an edge that faces the street.
        StreetEdge = 8
    }

    public enum RotationMode
    {
        // Keeps the prefab's rotation.
        None,
        Random,
        // Faces the building's average street normal.
        StreetAvg,
        // Faces across the nearest wall.
        Wall
    }

    [EnumFlag]
    public PlacementMode placementMode = PlacementMode.Default;
    public RotationMode rotationMode = RotationMode.Random;
    public BoxCollider spacer;

    /// <summary>
    /// True when the spacer box, placed with the prop's transform trs, overlaps a collider on the
    /// RoofProp layer.
    /// </summary>
    public static bool TestOverlap(BoxCollider spacer, Matrix4x4 trs)
    {
        Vector3 center = trs.MultiplyPoint3x4(spacer.center);
        Vector3 halfExtents = Vector3.Scale(spacer.size * 0.5f, trs.lossyScale);
        return Physics.OverlapBox(center, halfExtents, trs.rotation, 1 << LayerMask.NameToLayer("RoofProp")).Length > 0;
    }
}
