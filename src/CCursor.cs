using UnityEngine;

/// <summary>
/// The mouse cursor: the menu cursor or the in-game crosshair, shown or hidden, and confined to the
/// window as the mouse lock setting says. Core makes one from its prefab at start.
/// </summary>
public class CCursor : MonoBehaviour
{
    public enum Type
    {
        Cursor,
        Crosshair
    }

    public static CCursor instance { get; private set; }

    public Texture2D cursorTexture;
    public Vector2 cursorHotspot;
    public Texture2D crosshairTexture;
    public Vector2 crosshairHotspot;

    bool visible = false;
    Type type_ = Type.Cursor;

    public bool isVisible
    {
        get { return visible; }
        set
        {
            visible = value;
            UpdateCursor();
        }
    }

    public Type type
    {
        get { return type_; }
        set
        {
            type_ = value;
            UpdateCursor();
        }
    }

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Switches to the given cursor. overrideOtherCursors also shows it when something had hidden
    /// it.
    /// </summary>
    public static void SetCursor(Type type, bool overrideOtherCursors = false)
    {
        if (overrideOtherCursors)
            instance.visible = true;
        instance.type = type;
    }

    /// <summary>
    /// Applies visibility, image and lock state to the system cursor, e.g. after the window got the
    /// focus back.
    /// </summary>
    public void UpdateCursor()
    {
        Cursor.visible = visible;
        if (type_ == Type.Crosshair)
            Cursor.SetCursor(crosshairTexture, crosshairHotspot, CursorMode.Auto);
        else
            Cursor.SetCursor(cursorTexture, cursorHotspot, CursorMode.Auto);
        UpdateLockState();
    }

    /// <summary>
    /// Settings.mouseLock: 0 never confines the cursor, 1 always does, 2 only while the crosshair is
    /// in use.
    /// </summary>
    public static void UpdateLockState()
    {
        byte mouseLock = Settings.current != null ? Settings.current.mouseLock : (byte)0;
        bool confine = mouseLock == 1 || (mouseLock == 2 && instance != null && instance.type_ == Type.Crosshair);
        Cursor.lockState = confine ? CursorLockMode.Confined : CursorLockMode.None;
    }
}
