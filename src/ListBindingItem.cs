/*
 * A rebindable action row. SetIcon finds where the action and pole are bound in a player's maps
 * and shows that element's glyph, and Replace rebinds the row from a polled input. Replace needs
 * SetIcon to have run first: it reuses the cached actionMap's id and axis range, and it returns
 * early when none was found. The static helpers search keyboard and mouse maps for players with a
 * mouse, and joystick maps otherwise.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class ListBindingItem : ListItem
{
    public UIButton iconButton;

    public Action onBindingChanged;

    public int actionId;
    public Pole axisContribution;

    public ActionElementMap actionMap;

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void Update()
    {
        if (!uiButton.isSelected || !uiButton.menu.isInteractable || !uiButton.menu.isVisible)
        {
            return;
        }
    }

    public void SetIcon(Player input)
    {
        // actionMap stays null when the action has no binding for this pole, leaving the previous
        // sprite in place.
        actionMap = GetActionMap(GetControllerMap(input,actionId, axisContribution), actionId, axisContribution);
        if (actionMap == null) return;

        GlyphSet glyphSet = GlyphDatabase.Instance.GetByInput(input);
        GlyphData glyph = null;
        // Mouse players look glyphs up by element name, gamepad players by element id.
        if (input.controllers.hasMouse)
        {
            glyph = glyphSet.Get(actionMap.elementIdentifierName);
        }
        else
        {
            glyph = glyphSet.Get(actionMap.elementIdentifierId);
        }
        if (glyph != null)
        {
            iconButton.icon.sprite = glyph.icon;
        }
        else
        {
            if (null != glyphSet.defaultIcon)
            {
                iconButton.icon.sprite = glyphSet.defaultIcon;
            }
        }
    }
    
    public void Replace(Player input, ControllerPollingInfo info)
    {
        if (actionMap == null)
        {
            return;
        }

        ControllerMap newMap = GetControllerMap(input, info);
        if (newMap == null)
        {
            return;
        }

        ControllerMap prevMap = GetControllerMap(input, actionId, axisContribution);
        // When the new input comes from a different controller map, the old element map is deleted
        // there so the action is not bound on both.
        if (prevMap != null && prevMap != newMap)
        {
            prevMap.DeleteElementMap(actionMap.id);
        }
        
        if (info.controllerType == ControllerType.Keyboard)
        {
            // The current binding's element map id is passed so an entry with that id is replaced
            // rather than duplicated. Keyboard keys are bound without modifiers, and axes keep the
            // previous axis range.
            newMap.ReplaceOrCreateElementMap(new ElementAssignment(info.keyboardKey, ModifierKeyFlags.None, actionId, axisContribution, actionMap.id));
        }
        else if (info.elementType == ControllerElementType.Axis)
        {
            newMap.ReplaceOrCreateElementMap(new ElementAssignment(info.elementIdentifierId, actionMap.axisRange, actionId, axisContribution, actionMap.id));
        }
        else
        {
            newMap.ReplaceOrCreateElementMap(new ElementAssignment(info.elementIdentifierId, actionId, axisContribution, actionMap.id));
        }

        // Also refreshes the cached actionMap from the updated maps.
        SetIcon(input);
    }

    public static ActionElementMap GetActionMap(ControllerMap map, int actionId, Pole axisContribution)
    {
        if (map == null)
        {
            return null;
        }
        // Button actions prefer button elements, and every other action type prefers axis
        // elements. The second loop falls back to any element with the same pole, for example a
        // button bound to an axis action.
        ControllerElementType elementType = (ReInput.mapping.GetAction(actionId).type == InputActionType.Button) ? ControllerElementType.Button : ControllerElementType.Axis;
        ActionElementMap[] elementMaps = map.GetElementMapsWithAction(actionId);
        for (int i = 0; i < elementMaps.Length; i++)
        {
            if (elementMaps[i].axisContribution != axisContribution) continue;
            if (elementType != elementMaps[i].elementType) continue;
            return elementMaps[i];
        }
        for (int i = 0; i < elementMaps.Length; i++)
        {
            if (elementMaps[i].axisContribution != axisContribution) continue;
            return elementMaps[i];
        }
        return null;
    }

    static ControllerMap GetControllerMap(Player input, ControllerPollingInfo info)
    {
        // The target is the polled controller's map in the Gameplay category with the Default
        // layout.
        return input.controllers.maps.GetMap(info.controllerType, info.controllerId, "Gameplay", "Default");
    }

    public static ControllerMap GetControllerMap(Player input, int actionId, Pole axisContribution)
    {
        List<ControllerMap> maps = new List<ControllerMap>();
        if (input.controllers.hasMouse)
        {
            maps.AddRange(input.controllers.maps.GetAllMaps(ControllerType.Keyboard));
            maps.AddRange(input.controllers.maps.GetAllMaps(ControllerType.Mouse));
        }
        else
        {
            maps.AddRange(input.controllers.maps.GetAllMaps(ControllerType.Joystick));
        }
        // Returns the first map, in search order, that binds the action with this pole, or null.
        foreach (ControllerMap map in maps)
        {
            foreach (ActionElementMap em in map.GetElementMapsWithAction(actionId))
            {
                if (em.axisContribution == axisContribution)
                {
                    return map;
                }
            }
        }
        return null;
    }
}
