/*
 * Holds one device family's glyphs and resolves the glyph bound to an action for a player.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Asset/Glyph Set")]
public class GlyphSet : ScriptableObject
{
    public string displayName;
    public List<string> devices = new List<string>();
    public List<GlyphData> items = new List<GlyphData>();
    public Sprite defaultIcon;

    /// <summary>
    /// List.Find returns null when no glyph has this name; with duplicates the first wins.
    /// </summary>
    public GlyphData Get(string name)
    {
        return this.items.Find((item) => item.name == name);
    }

    public GlyphData Get(int id)
    {
        return this.items.Find((item) => item.id == id);
    }

    /// <summary>
    /// Returns null without a player or when no action mapping is found for the action and axis
    /// side.
    /// </summary>
    public GlyphData Get(int actionId, Pole axisContribution, Rewired.Player input)
    {

        if (input == null)
        {
            return null;
        }

        var controllerMap = ListBindingItem.GetControllerMap(input, actionId, axisContribution);
        var actionMap = ListBindingItem.GetActionMap(controllerMap, actionId, axisContribution);
        if (actionMap == null)
        {
            return null;
        }

        // Mouse players match glyphs by element name, everyone else by element id.
        if (input.controllers.hasMouse)
        {
            return Get(actionMap.elementIdentifierName);
        }
        else
        {
            return Get(actionMap.elementIdentifierId);
        }
    }
}

[System.Serializable]
public class GlyphData
{
    public string name;
    public Sprite icon;
    public string displayText;
    public int id = -1;
    public Color color = Color.white;
}
