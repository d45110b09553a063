/*
 * Holds a window's rectangle together with its client area size.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WindowInfo
{
    public Rect rect;
    public Vector2 clientSize;
}
