using UnityEngine;

/// <summary>
/// A shop sign painted on storefront glass: one frame of a decal atlas. frame is the sub-rectangle
/// of the material's texture in normalised UV, with Y running from the top of the texture down.
/// </summary>
[System.Serializable]
public class StorefrontWindowDecal
{
    public Material material;
    public Rect frame = new Rect(0f, 0f, 1f, 1f);
}
