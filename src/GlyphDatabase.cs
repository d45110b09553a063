/*
 * Looks up controller glyph sets and the icon bound to an input action for a given player.
 * GetByInput picks a set from the player's controllers, GetImage and SetImage then ask that set
 * for the action's glyph, and every lookup yields null when nothing matches.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Asset/Glyph Database")]
public class GlyphDatabase : ScriptableObject
{
    public static GlyphDatabase Instance
    {
        get
        {
            // Only available in play mode with Core present; edit-mode code gets null.
            if (Application.isPlaying && Core.Exists)
            {
                return Core.Instance.glyphDatabase;
            }

            return null;
        }
    }

    public GlyphSet[] items = new GlyphSet[0];

    public GlyphSet GetByName(string n)
    {
        // Array.Find returns null when no set has this name.
        return System.Array.Find(items, s => s.name == n);
    }

    public GlyphSet GetByDisplayName(string n)
    {
        return System.Array.Find(items, s => s.displayName == n);
    }

    public GlyphSet GetByDeviceId(string deviceId)
    {
        return System.Array.Find(items, s => s.devices.Contains(deviceId));
    }

    public GlyphSet GetByInput(Rewired.Player input)
    {
        if (input == null) return null;

        // A mouse means keyboard and mouse glyphs, checked before any joystick.
        if (input.controllers.hasMouse)
        {
            return GetByName("KeyboardMouse");
        }

        if (input.controllers.joystickCount == 0)
        {
            return GetByName("XboxOne");
        }

        // Matches the first joystick's hardware type GUID text against each set's device list;
        // unknown pads, like no pad at all, fall back to the XboxOne set.
        return GetByDeviceId(input.controllers.Joysticks[0].hardwareTypeGuid.ToString()) ?? GetByName("XboxOne");
    }

    public Sprite GetImage(Rewired.Player input, int actionId, Pole axisContribution = Pole.Positive)
    {
        var glyphSet = GetByInput(input);
        if (null != glyphSet)
        {
            var glyph = glyphSet.Get(actionId, axisContribution, input);
            if (glyph != null)
            {
                return glyph.icon;
            }
        }

        return null;
    }
    
    public void SetImage(Image image, Rewired.Player input, int actionId, Pole axisContribution = Pole.Positive)
    {
        var glyphSet = GetByInput(input);
        if (null != glyphSet)
        {
            var glyph = glyphSet.Get(actionId, axisContribution, input);
            if (glyph != null)
            {
                // When no set or glyph is found the image keeps its current sprite.
                image.sprite = glyph.icon;
            }
        }
    }
}
