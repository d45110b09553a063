/*
 * Shows the glyph for one Rewired action, or for a named glyph, on an Image or SpriteRenderer, and
 * switches keyboard and gamepad objects for the resolved player's device. Enabling only sets a
 * flag, so the refresh runs once on the next Update; UpdateState is public and can also be called
 * directly.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class InputActionIcon : MonoBehaviour
{
    [ActionIdProperty(typeof(RewiredActions))]
    public int actionId = -1;
    public bool mainInput;
    public Player overrideInput;
    public Pole axisContribution;
    public string overrideGlyphName;

    public GameObject keyboardGameObject;
    public GameObject gamepadGameObject;

    private MenuView menu_;
    public MenuView menu
    {
        get { return menu_ ?? (menu_ = MenuView.GetParent(transform)); }
    }

    public Player inputPlayer
    {
        // Resolution order: overrideInput if set, else the main input when mainInput is ticked,
        // else the input of the nearest parent MenuView.
        get { return overrideInput ?? (mainInput ? PlayersManager.mainInput : menu.input); }
    }

    private Image image_;
    public Image image
    {
        get { return image_ ?? (image_ = GetComponent<Image>()); }
    }

    private SpriteRenderer spriteRenderer_;
    public SpriteRenderer spriteRenderer
    {
        get { return spriteRenderer_ ?? (spriteRenderer_ = GetComponent<SpriteRenderer>()); }
    }

    private bool updateState;

    public Sprite xboxOneDefaultIcon;
    public Sprite nintendoSwitchDefaultIcon;

    void OnEnable()
    {
        updateState = true;
    }

    void Update()
    {
        if (updateState)
        {
            updateState = false;
            UpdateState();
        }
    }

    public void UpdateState()
    {
        // The icon is hidden when there is neither an action id (-1 means unset) nor an override
        // glyph name; the early return below skips the lookup in that same case.
        SetEnabled(actionId > -1 || !string.IsNullOrEmpty(overrideGlyphName));

        if (keyboardGameObject)
        {
            keyboardGameObject.SetActive(inputPlayer.controllers.hasMouse);
        }
        if (gamepadGameObject)
        {
            gamepadGameObject.SetActive(!inputPlayer.controllers.hasMouse);
        }

        if ((actionId == -1) && string.IsNullOrEmpty(overrideGlyphName)) return;

        GlyphSet glyphSet = GlyphDatabase.Instance.GetByInput(inputPlayer);
        if (glyphSet)
        {
            // A non-empty overrideGlyphName wins over actionId, and the action lookup also passes
            // the axis pole, so each pole is looked up separately.
            GlyphData glyph = string.IsNullOrEmpty(overrideGlyphName) ? glyphSet.Get(actionId, axisContribution, inputPlayer) : glyphSet.Get(overrideGlyphName);
            if (glyph != null)
            {
                SetSprite(glyph.icon);
            }
            else
            {
                // When no glyph matches, the Xbox One sprite set on this component is preferred
                // over the glyph set's default; if neither exists the previous sprite stays.
                if (null != xboxOneDefaultIcon)
                {
                    SetSprite(xboxOneDefaultIcon);
                }
                else if (null != glyphSet.defaultIcon)
                {
                    SetSprite(glyphSet.defaultIcon);
                }
            }
        }
    }
    
    void SetEnabled(bool state)
    {
        // Image takes precedence over SpriteRenderer, so a GameObject with both only updates the
        // Image.
        if (image)
        {
            image.enabled = state;
        }
        else if (spriteRenderer)
        {
            spriteRenderer.enabled = state;
        }
    }

    void SetSprite(Sprite sprite)
    {
        if (image)
        {
            image.sprite = sprite;
        }
        else if (spriteRenderer)
        {
            spriteRenderer.sprite = sprite;
        }
    }
}
