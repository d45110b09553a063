using Rewired;
using UnityEngine;

/// <summary>
/// One local player position. A slot is active while a player has joined on it; it keeps its
/// player info (level, parts, abilities) between joins, and the Rewired player of the same index
/// is its input.
/// </summary>
public class PlayerSlot
{
    public readonly int index;
    public bool isActive;
    /// <summary>
    /// The slot of the main user: its profile owns the user storage and its input drives the menus.
    /// </summary>
    public bool isMain;
    /// <summary>
    /// Keeps a lost controller from opening the disconnect popup again.
    /// </summary>
    public bool ignoreDisconnect;
    public PlayerProfile profile;
    public PlayerInfo info;

    public PlayerSlot(int index)
    {
        this.index = index;
        info = new PlayerInfo { slot = this };
    }

    public Player input
    {
        get { return ReInput.players.GetPlayer(index); }
    }

    public string name
    {
        get { return "Player " + (index + 1); }
    }

    /// <summary>
    /// True while the slot's player holds keyboard and mouse or a joystick.
    /// </summary>
    public bool isControllerActive
    {
        get { return input.controllers.hasMouse || input.controllers.joystickCount > 0; }
    }

    public InputSourceType inputSourceType
    {
        get { return CInput.GetInputSourceType(input); }
    }

    public int GetUserId()
    {
        return XboxExt.GetUserId(this);
    }
}
