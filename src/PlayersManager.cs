using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// Holds the local player slots (eight, for versus; the campaign uses the first four) and which
/// of them is the main slot. Joining, leaving and user changes go through here and are announced by
/// the static events. Core adds it at start and calls Initialize.
/// </summary>
public class PlayersManager : Singleton<PlayersManager>
{
    public const int maxPlayers = 8;

    public List<PlayerSlot> playerSlots = new List<PlayerSlot>();

    /// <summary>
    /// A slot joined, left or changed its user.
    /// </summary>
    public static Action<PlayerSlot> onPlayerSlotChanged;
    /// <summary>
    /// The main slot changed; the argument is the previous main slot.
    /// </summary>
    public static Action<PlayerSlot> onMainSlotChanged;
    /// <summary>
    /// A slot got another profile.
    /// </summary>
    public static Action<PlayerSlot> onProfileChanged;
    /// <summary>
    /// A slot's user changed: slot index and the previous user id.
    /// </summary>
    public static Action<int, int> onPlayerSlotUserChanged;
    public static Action<int> onUserSignedIn;
    public static Action<int> onUserSignedOut;
    public static Action<int, SOD> onUserSignOutStarted;
    /// <summary>
    /// A joystick connected (true) or is about to disconnect (false): controller id and state.
    /// </summary>
    public static Action<int, bool> onGamepadStateChanged;

    bool initialized = false;

    public static PlayerSlot mainSlot
    {
        get
        {
            foreach (PlayerSlot slot in Instance.playerSlots)
            {
                if (slot.isMain)
                    return slot;
            }
            return null;
        }
    }

    public static int mainUserId
    {
        get
        {
            PlayerSlot slot = mainSlot;
            return slot != null ? slot.GetUserId() : -1;
        }
    }

    /// <summary>
    /// True when the main slot plays as a profile that can save.
    /// </summary>
    public static bool canSave
    {
        get
        {
            PlayerSlot slot = mainSlot;
            return slot != null && slot.profile != null && slot.profile.canSave;
        }
    }

    /// <summary>
    /// The main slot's input, or the first slot's while there is no main slot.
    /// </summary>
    public static Player mainInput
    {
        get
        {
            PlayerSlot slot = mainSlot;
            return slot != null ? slot.input : GetSlot(0).input;
        }
    }

    public void Initialize()
    {
        if (initialized)
            return;
        initialized = true;
        instance = this;

        for (int i = 0; i < maxPlayers; i++)
            playerSlots.Add(new PlayerSlot(i));

        ControllerManager.CallAfterInit(() =>
        {
            ReInput.ControllerConnectedEvent += OnControllerConnected;
            ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;
        });
    }

    /// <summary>
    /// The user running the game owns the main slot from the start, before anyone has joined, so
    /// the user storage is created at once. Runs after Core has set up the save manager, which
    /// listens for this.
    /// </summary>
    void Start()
    {
        if (mainSlot == null)
            SetMainSlot(playerSlots[0]);
    }

    void OnDestroy()
    {
        if (initialized)
        {
            ReInput.ControllerConnectedEvent -= OnControllerConnected;
            ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;
        }
    }

    void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        if (args.controllerType == ControllerType.Joystick && onGamepadStateChanged != null)
            onGamepadStateChanged(args.controllerId, true);
    }

    void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
    {
        // Sent before Rewired removes the joystick, so its player slot can still be found.
        if (args.controllerType == ControllerType.Joystick && onGamepadStateChanged != null)
            onGamepadStateChanged(args.controllerId, false);
    }

    /// <summary>
    /// Makes slot the main slot, playing as the local user.
    /// </summary>
    static void SetMainSlot(PlayerSlot slot)
    {
        PlayerSlot oldMainSlot = mainSlot;
        if (oldMainSlot != null)
            oldMainSlot.isMain = false;
        slot.isMain = true;
        SetProfile(slot, UserManager.GetProfile(UserManager.localUserId));

        if (onMainSlotChanged != null)
            onMainSlotChanged(oldMainSlot);
    }

    static void SetProfile(PlayerSlot slot, PlayerProfile profile)
    {
        if (slot.profile != null && slot.profile.slot == slot)
            slot.profile.slot = null;
        slot.profile = profile;
        profile.slot = slot;

        if (onProfileChanged != null)
            onProfileChanged(slot);
    }

    static PlayerProfile CreateGuestProfile(PlayerSlot slot)
    {
        return new PlayerProfile { name = slot.name, canSave = false };
    }

    public static PlayerSlot GetSlot(int index)
    {
        return Instance.playerSlots[index];
    }

    public static bool IsSlotActive(int index)
    {
        return index >= 0 && index < Instance.playerSlots.Count && Instance.playerSlots[index].isActive;
    }

    /// <summary>
    /// The first slot nobody has joined, or null when all are taken.
    /// </summary>
    public static PlayerSlot GetNextFreeSlot()
    {
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (!slot.isActive)
                return slot;
        }
        return null;
    }

    public static int GetActivePlayerCount()
    {
        int count = 0;
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (slot.isActive)
                count++;
        }
        return count;
    }

    /// <summary>
    /// The active slots in index order, or, when slot indices are given, the active ones among them
    /// in the given order.
    /// </summary>
    public static PlayerSlot[] GetActiveSlots(params int[] order)
    {
        List<PlayerSlot> slots = new List<PlayerSlot>();
        if (order == null || order.Length == 0)
        {
            foreach (PlayerSlot slot in Instance.playerSlots)
            {
                if (slot.isActive)
                    slots.Add(slot);
            }
        }
        else
        {
            foreach (int index in order)
            {
                if (IsSlotActive(index))
                    slots.Add(Instance.playerSlots[index]);
            }
        }
        return slots.ToArray();
    }

    public static void CallForActiveSlots(Action<PlayerSlot> callback)
    {
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (slot.isActive)
                callback(slot);
        }
    }

    public static int GetTotalPlayerLevel()
    {
        int total = 0;
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (slot.isActive)
                total += slot.info.level;
        }
        return total;
    }

    /// <summary>
    /// The active slot whose player holds the joystick with this id, or null.
    /// </summary>
    public static PlayerSlot GetSlotByController(int controllerId)
    {
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (slot.isActive && slot.input.controllers.ContainsController(ControllerType.Joystick, controllerId))
                return slot;
        }
        return null;
    }

    public static PlayerSlot GetSlotByUserId(int userId)
    {
        if (userId == -1)
            return null;
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (slot.isActive && slot.GetUserId() == userId)
                return slot;
        }
        return null;
    }

    /// <summary>
    /// Gives the controller to the slot's player and marks the slot joined; a null controller
    /// takes the player's controllers away.
    /// </summary>
    public static void SetController(PlayerSlot slot, Controller controller)
    {
        ControllerManager.SetController(slot.input, controller);
        slot.isActive = controller != null;
    }

    /// <summary>
    /// Gives the joined slot its profile: with no main slot it becomes the main slot and plays as
    /// the local user, otherwise it plays as a guest. The callback runs once the profile is set.
    /// </summary>
    public static void CreatePlayerProfile(PlayerSlot slot, Action callback)
    {
        slot.isActive = true;
        if (mainSlot == null)
            SetMainSlot(slot);
        else if (!slot.isMain)
            SetProfile(slot, CreateGuestProfile(slot));

        if (onPlayerSlotChanged != null)
            onPlayerSlotChanged(slot);

        if (callback != null)
            callback();
    }

    public static void SetControllerAndProfile(PlayerSlot slot, Controller controller, Action callback)
    {
        SetController(slot, controller);
        CreatePlayerProfile(slot, callback);
    }

    /// <summary>
    /// Shows the platform's account picker for input's player. There is none on PC: the local user
    /// is picked at once.
    /// </summary>
    public static void SignIn(Player input, Action<int, bool> callback)
    {
        if (callback != null)
            callback(UserManager.localUserId, false);
    }

    /// <summary>
    /// Lets the slot play as the given user; -1 or an unknown user makes it a guest.
    /// </summary>
    public static void SetUser(PlayerSlot slot, int userId)
    {
        int oldUserId = slot.GetUserId();
        PlayerProfile profile = UserManager.GetProfile(userId);
        SetProfile(slot, profile != null ? profile : CreateGuestProfile(slot));

        if (onPlayerSlotUserChanged != null)
            onPlayerSlotUserChanged(slot.index, oldUserId);
        if (onPlayerSlotChanged != null)
            onPlayerSlotChanged(slot);
    }

    /// <summary>
    /// The slot's player leaves: it loses its controllers and, if it was the main slot, the slot is
    /// no longer main.
    /// </summary>
    public static void ClearSlot(int index)
    {
        PlayerSlot slot = GetSlot(index);
        bool wasMain = slot.isMain;

        ControllerManager.ClearPlayer(slot.input);
        slot.isActive = false;
        slot.isMain = false;
        slot.ignoreDisconnect = false;

        if (wasMain && onMainSlotChanged != null)
            onMainSlotChanged(slot);
        if (onPlayerSlotChanged != null)
            onPlayerSlotChanged(slot);
    }

    /// <summary>
    /// Every player leaves.
    /// </summary>
    public static void ClearPlayers()
    {
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (slot.isActive)
                ClearSlot(slot.index);
        }
    }

    /// <summary>
    /// Every player but the main one leaves.
    /// </summary>
    public static void ClearOtherPlayers()
    {
        foreach (PlayerSlot slot in Instance.playerSlots)
        {
            if (slot.isActive && !slot.isMain)
                ClearSlot(slot.index);
        }
    }
}
