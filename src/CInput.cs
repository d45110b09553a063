/*
 * Static helpers that read input across the player slots held by PlayersManager, plus per-player
 * queries about device type, connection and the DualShock 4 light bar. The button queries return
 * true as soon as any active slot reports the action. GetButtonDownAny instead checks every
 * Rewired player, whether active or not.
 */
using Rewired;
using Rewired.ControllerExtensions;
using UnityEngine;

public class CInput
{
    /// <summary>
    /// Opens the current menu's help, like Help does on the ability page.
    /// </summary>
    public const int CANCEL = RewiredActions.Help;

    /// <summary>
    /// True when at least one active slot owns the mouse. Inactive slots that hold the mouse are
    /// ignored.
    /// </summary>
    public static bool playerWithMouseExists
    {
        get
        {
            foreach (PlayerSlot slot in Singleton<PlayersManager>.Instance.playerSlots)
            {
                if (slot.isActive && slot.input.controllers.hasMouse)
                    return true;
            }
            return false;
        }
    }

    public static void Update()
    {
    }

    /// <summary>
    /// Only the player's first joystick is checked. Returns null when the player is null or has no
    /// joystick.
    /// </summary>
    public static DualShock4Extension GetDualShock4(Player input)
    {
        if (input == null || input.controllers.joystickCount <= 0)
            return null;

        return input.controllers.Joysticks[0].GetExtension<DualShock4Extension>();
    }

    public static void SetDualShock4Color(Player input, Color color)
    {
        DualShock4Extension ds4 = GetDualShock4(input);
        // Does nothing for players whose first joystick yields no DualShock 4 extension.
        if (ds4 != null)
            ds4.SetLightColor(color);
    }

    /// <summary>
    /// Mouse ownership wins: a player holding both the mouse and a joystick is reported as
    /// KeyboardAndMouse. Only a player with neither gets None.
    /// </summary>
    public static InputSourceType GetInputSourceType(Player input)
    {
        if (input == null)
            return InputSourceType.None;

        if (!input.controllers.hasMouse && input.controllers.joystickCount <= 0)
            return InputSourceType.None;

        if (!input.controllers.hasMouse)
            return InputSourceType.Joystick;

        return InputSourceType.KeyboardAndMouse;
    }

    public static bool GetButton(int actionId)
    {
        foreach (PlayerSlot slot in Singleton<PlayersManager>.Instance.playerSlots)
        {
            if (slot.isActive && slot.input.GetButton(actionId))
                return true;
        }
        return false;
    }

    public static bool GetButtonDown(int actionId)
    {
        foreach (PlayerSlot slot in Singleton<PlayersManager>.Instance.playerSlots)
        {
            if (slot.isActive && slot.input.GetButtonDown(actionId))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike GetButtonDown, this ignores whether a slot is active and asks every Rewired player.
    /// That lets presses from controllers still held by the system player count.
    /// </summary>
    public static bool GetButtonDownAny(int actionId)
    {
        foreach (Player input in ReInput.players.AllPlayers)
        {
            if (input.GetButtonDown(actionId))
                return true;
        }
        return false;
    }

	public static int GetNumActiveGamepads()
	{
		return 0;
	}

	public static int GetUserIdForInput(Player input)
    {
        return -1;
    }

    public static ulong GetGamepadIdForInput(Player input)
    {
        return 0;
    }

    /// <summary>
    /// A player holding the mouse counts as connected without any keyboard check. Otherwise any
    /// connected joystick is enough.
    /// </summary>
    public static bool IsControllerConnected(Player input)
    {
        if (input == null)
            return false;

        if (input.controllers.hasMouse)
            return true;

        foreach (Controller controller in input.controllers.Joysticks)
        {
            if (controller.isConnected)
                return true;
        }
        return false;
    }

    public static ulong GetGamepadId(uint index)
    {
        return 0;
    }

    public static int GetUserIdForGamepad(uint index)
    {
        return 0;
    }

    public static bool IsGamepadActive(uint index)
    {
        return false;
    }
}
