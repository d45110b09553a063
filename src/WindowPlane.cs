using UnityEngine;

/// <summary>
/// Marks a window's glass pane on a generated building. Story 0 is ground-floor storefront glass,
/// story 1 an upper-floor window; width is the pane's width, which limits the size of the window
/// prop placed on it.
/// </summary>
public class WindowPlane : MonoBehaviour
{
    public int story;
    public float width;
    // The window prop placed on this pane, or null while the pane is free.
    public WindowProp propObject;
}
