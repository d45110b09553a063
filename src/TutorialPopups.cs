using UnityEngine;

/// <summary>
/// Holder of the tutorial's popups, which GameUI adds in a tutorial level. Each popup is a child
/// object shown while it is active; while one is up, the game does not pause or open the
/// disconnect popup.
/// </summary>
public class TutorialPopups : Singleton<TutorialPopups>
{
    public bool isVisible
    {
        get
        {
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                    return true;
            }
            return false;
        }
    }

    void Awake()
    {
        instance = this;
    }
}
