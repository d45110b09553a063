/*
 * Tracks which screen or mode the app is in, maps that mode to a presence label, and writes a
 * small snapshot of it to app storage when the app suspends. Initialize subscribes to focus,
 * sign-out and slot-change events, then loads the stored snapshot once app storage is ready.
 * WaitForState holds callbacks until that load finishes, or runs them at once if it already has.
 * SetState sends a changed presence label to each active slot whose profile can save, but every
 * presence call stops in SetPresenceAsync, which reports success without sending anything.
 */
using Dynasty;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;

public enum TitleState
{
    SplashScreen,
    TitleScreen,
    GameSelect,
    GameMenu,
    MainMenu,
    Credits,
    InGame,
    PostGame,
    PostGameMenu,
    PVPLobby,
    InPVPGame
}
[CreateSimpleSingleton("TitleStateManager", false)]
public class TitleStateManager
{
    public static bool hasFocus = true;

    public class StateVariables
    {
        public TitleState state;
        public string saveId;
        public int userId = -1;
        /// <summary>
        /// One entry per player slot; IsStateValid treats 0 as an empty slot.
        /// </summary>
        public int[] controllers = new int[8];
    }

    private static TitleStateManager instance;

    public static TitleState state;
    public static string presence;
    /// <summary>
    /// While null, wasSuspended is false and IsStateValid() with no argument returns false.
    /// </summary>
    public static StateVariables suspendVariables;
    private static bool stateLoaded;
    /// <summary>
    /// Holds callbacks added by WaitForState before loading finishes; they run once and are then
    /// cleared.
    /// </summary>
    private static Action onStateLoaded;

    private bool initialized;

    public static bool disableAutopause;

    #region Initialization

    public static TitleStateManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// PostGame counts as "inGame" while PostGameMenu counts as "inMenu"; any value not listed
    /// gives null.
    /// </summary>
    private static string GetPresenceString(TitleState state)
    {
        switch (state)
        {
            case TitleState.SplashScreen:
            case TitleState.TitleScreen:
            case TitleState.GameSelect:
            case TitleState.GameMenu:
            case TitleState.MainMenu:
            case TitleState.Credits:
            case TitleState.PostGameMenu:
            case TitleState.PVPLobby:
                return "inMenu";
            case TitleState.InGame:
            case TitleState.PostGame:
                return "inGame";
            case TitleState.InPVPGame:
                return "inPVPGame";
            default:
                return null;
        }
    }
    #endregion

    #region App State Management

    public static bool wasSuspended
    {
        get
        {
            return (suspendVariables != null);
        }
    }

    //returns true if state conditions don't prevent resuming
    public static bool IsStateValid(StateVariables s = null)
    {
        // With no argument it checks suspendVariables, and it fails when there is nothing to
        // check.
        if (s == null)
        {
            if (suspendVariables == null)
                return false;
            s = suspendVariables;
        }

        // Each nonzero controller id must be an active gamepad, so {3, 0, …} is valid only while
        // gamepad 3 is active.
        for (int i = 0; i < 8; i++)
        {
            if (s.controllers[i] == 0 || CInput.IsGamepadActive((uint)s.controllers[i]))
                continue;
            return false;
        }

        return true;
    }

    public static void SetState(TitleState s)
    {
        // A move from MainMenu to Credits changes state, but both map to "inMenu", so no presence
        // update is sent.
        if (s != state)
        {
            state = s;
            string p = GetPresenceString(state);
            if (p != presence)
            {
                presence = p;

                PlayersManager.CallForActiveSlots((PlayerSlot slot) =>
                {
                    if (slot.profile.canSave)
                    {
                        SetPresence(slot.GetUserId(), presence);
                    }
                });
            }
        }
    }

    static void SaveState()
    {
        BDM o = BDM.Object();
        o.Set("state", (byte)state);

        o.Set("userId", PlayersManager.mainUserId);

        // Stored as an empty string when the session has no saved game.
        string saveId = Session.current.savedGame ? Session.current.save.file : "";
        o.Set("saveId", saveId);

        int[] controllers = new int[8];
        for (int i = 0; i < 8; i++)
        {
            // The byte cast keeps only the low 8 bits of each slot's input id.
            controllers[i] = (byte)(PlayersManager.GetSlot(i).input.id);
        }

        o.Set("controllers", BDM.Array(controllers));

        // The write is asynchronous, and a failure is only logged.
        SavesManager.appStorage.SubmitData("default", "state", o.GetBytes(),
            delegate (AsyncResult op)
            {
                if (!op.success)
                    Debug.Log("SaveState failed");
            }
        );
    }

    static void LoadState()
    {
        // Cleared before the request so that WaitForState queues callers until the reply arrives;
        // the reply marks the state loaded whether or not it succeeded.
        stateLoaded = false;
        SavesManager.appStorage.GetData("default", "state", delegate (KeyValuePair<string, byte[]>[] data, AsyncResult op)
        {
            bool hasData = op.success;
            stateLoaded = true;
            if (onStateLoaded != null)
                onStateLoaded();
            onStateLoaded = null;
        });
    }

    static void ResetState()
    {
        SavesManager.appStorage.DeleteData("default", "state", delegate (AsyncResult op)
        {
        });
    }

    public static void WaitForState(Action callback)
    {
        Debug.Log("TitleStateManager::WaitForState");
        if (stateLoaded)
        {
            Debug.Log("State loaded.");
            callback();
            return;
        }

        // Combining delegates with += lets several waiters all run, in the order they registered.
        onStateLoaded += callback;
    }

    public void Initialize()
    {
        // Repeated calls do nothing, so the event handlers are never subscribed twice.
        if (initialized)
            return;

        instance = this;
        initialized = true;

        // 0 is SplashScreen, the first TitleState member.
        TitleState s = 0;
        state = s;
        presence = GetPresenceString(s);

        Core.onAppFocusChanged += OnAppFocusChanged;
        PlayersManager.onUserSignOutStarted += OnUserSignOutStarted;
        PlayersManager.onPlayerSlotUserChanged += OnPlayerSlotUserChanged;

        SavesManager.WaitForAppStorage(delegate (bool success)
        {
            if (success) LoadState();
            else
            {
                // When storage is unavailable, the state is still marked loaded and waiting
                // callbacks are flushed, so WaitForState callers are not left waiting.
                stateLoaded = true;
                if (onStateLoaded != null)
                    onStateLoaded();
                onStateLoaded = null;
            }
        });
    }

    public void Dispose()
    {
        // Undoes Initialize, and only after Initialize has run.
        if (!initialized)
            return;

        instance = null;
        initialized = false;

        Core.onAppFocusChanged -= OnAppFocusChanged;
        PlayersManager.onUserSignOutStarted -= OnUserSignOutStarted;
        PlayersManager.onPlayerSlotUserChanged -= OnPlayerSlotUserChanged;
    }
    #endregion

    #region Callbacks

    public void OnSuspending()
    {
        Debug.Log("Suspending");
        SaveState();
    }

    public void OnResuming(double secondsSuspended)
    {
        Debug.Log("Resuming:" + secondsSuspended);
        // Deletes the snapshot that OnSuspending stored.
        ResetState();
        DisconnectPopup.CheckGamepads();
    }

    void OnAppFocusChanged(bool focusStatus)
    {
        hasFocus = focusStatus;
        if (focusStatus == false)
        {
            // Pauses only while a game is running and outside post-game, and only when no
            // disconnect popup, end screen or visible tutorial popup is up and disableAutopause is
            // off.
            if (Singleton<Game>.Exists && Game.isRunning && !Game.isPostGame && !DisconnectPopup.isOpen && !Game.isEndScreenOpen && !(Singleton<TutorialPopups>.Exists && Singleton<TutorialPopups>.Instance.isVisible) && !disableAutopause)
            {
                GameUI.Instance.Pause(true);
            }
        }
        else
        {
            CCursor.instance.UpdateCursor();
        }
    }

    void OnUserSignOutStarted(int userId, SOD deferral)
    {
        SetPresence(userId, null);
        // The deferral is completed right after presence is cleared.
        deferral.Complete();
    }

    void OnPlayerSlotUserChanged(int index, int oldUserId)
    {
    }
    #endregion

    #region RichPresence
    public static void SetPresence(int userId, string stringId)
    {
        // -1 means no user, the same value StateVariables.userId starts with.
        if (userId == -1)
            return;

        // A null or empty id marks the user inactive and is passed as the literal "null".
        SetPresenceAsync(userId, !string.IsNullOrEmpty(stringId), stringId != null && stringId != "" ? stringId : "null",
            delegate (bool success)
            {
            }
        );
    }

    private static void SetPresenceAsync(int userId, bool userIsActive, string stringId, Action<bool> callback)
    {
        if (userId == -1)
        {
            callback(false);
            return;
        }

        //presence strings are disabled
        callback(true);
    }

    public static void GetPresenceAsync(int userId, string xuid, Action<string, string[]> callback)
    {
        // Always answers with null for both results.
        callback(null, null);
    }

    #endregion
}
