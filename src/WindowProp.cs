using UnityEngine;

/// <summary>
/// A prop placed behind a window pane (curtains, plants, shop goods). It is a LevelProp, so it
/// takes part in spacing tests; boundingBox is its size, set on the prefab, and a prop fits a
/// pane when its half width is less than the pane width.
/// </summary>
public class WindowProp : LevelProp
{
    public Bounds boundingBox;
}
