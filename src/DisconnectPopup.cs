/*
 * Drives the popup shown when an active player loses their controller or their signed-in profile.
 * Static and instance event handlers open the popup for the affected slot, pausing gameplay when a
 * game is running, and pick a graphic for the disconnect or sign-out case. OnUpdate waits for the
 * player to recover, either by connecting a replacement controller or by signing back in, or to
 * give up by holding Back. Continue then decides between resuming, dropping the slot or returning
 * to the menu. After each resolution in the menu, and after each normal or non-main resolution in
 * a game, CheckGamepads runs again so the next affected slot gets its own popup.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class DisconnectPopup : MenuView
{
    public enum PopupMode
    {
        Disconnect,
        SignOut,
    };

    public static bool popupEnabled = true;
    private static DisconnectPopup instance_;
    public static DisconnectPopup instance { get { return instance_; } }
    public static bool isOpen { get { return instance.isVisible; } }
    /// <summary>
    /// The popup may open when no game exists, or when a game is past loading and no end screen,
    /// post-game state or visible tutorial popup is in the way.
    /// </summary>
    public static bool canOpen { get { return !Game.Exists || ((Game.Instance.gameState != Game.GameState.Loading) && !Game.isEndScreenOpen && !Game.isPostGame && !(TutorialPopups.Exists && TutorialPopups.Instance.isVisible)); } }

    public Text nameText;
    public Image continueFillImage;

    private PopupMode mode;

    public GraphicState graphicState;

    int userId;

    /// <summary>
    /// Slots that lost their controller are handled before slots whose profile signed out. Only the
    /// first match opens the popup; the rest are reached through later calls from Continue.
    /// </summary>
    public static void CheckGamepads()
    {
        if (PlayersManager.mainSlot == null)
            return;

        foreach (PlayerSlot slot in PlayersManager.Instance.playerSlots)
        {
            // ignoreDisconnect skips a slot whose player was already abandoned and self-destructed
            // in a running game.
            if (slot.isActive && !slot.isControllerActive && !slot.ignoreDisconnect)
            {
                instance.slot = slot;
                // -1 marks that no particular user has to sign back in for this case.
                instance.userId = -1;
                if (!instance.isInMenu)
                    GameUI.Instance.Pause(false);
                instance.parent.Show("Disconnect", false);
                instance.SetMode(PopupMode.Disconnect);
                return;
            }
        }

        foreach (PlayerSlot slot in PlayersManager.Instance.playerSlots)
        {
            if (slot.isActive && !slot.profile.isActive)
            {
                instance.slot = slot;
                instance.userId = XboxExt.GetUserId(slot);
                if (!instance.isInMenu)
                    GameUI.Instance.Pause(false);
                instance.parent.Show("Disconnect", false);
                instance.SetMode(PopupMode.SignOut);
                return;
            }
        }
    }

    bool isInMenu { get { return !Game.Exists; } }

    bool isDialogOpen = false;

    protected override void OnInitialize()
    {
        instance_ = this;

        PlayersManager.onGamepadStateChanged += OnGamepadStateChanged;
        PlayersManager.onUserSignedIn += OnUserSignedIn;
        PlayersManager.onUserSignedOut += OnUserSignedOut;

        gameObject.SetActive(true);
        // Toggling the object leaves it inactive, so the popup starts hidden until it is shown.
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (instance_ == this)
            instance_ = null;

        PlayersManager.onGamepadStateChanged -= OnGamepadStateChanged;
        PlayersManager.onUserSignedIn -= OnUserSignedIn;
        PlayersManager.onUserSignedOut -= OnUserSignedOut;
    }

    protected override void OnShow()
    {
        SetInteractable(true);

        nameText.text = slot.name;
    }

    protected override void OnUpdate()
    {
        if (CInput.GetButton(RewiredActions.Back))
        {
            // Holding Back fills the bar at one unit per second of unscaled time, so about one
            // second of holding abandons the slot.
            continueFillImage.fillAmount += Time.unscaledDeltaTime;
            if (continueFillImage.fillAmount >= 1)
            {
                Continue(false);
                return;
            }
        }
        else
        {
            continueFillImage.fillAmount = 0;
        }

        if (mode == PopupMode.Disconnect)
        {
            // In disconnect mode, a replacement controller picked up for this slot's input counts
            // as a normal recovery.
            if (ControllerManager.DetectReplace(slot.input))
            {
                Continue(true);
            }
        }
        else if (slot.input.GetButtonDown(RewiredActions.Continue))
        {
            // Keeps OnUserSignedIn from resolving the popup while the sign-in dialog is up, so the
            // callback below makes the decision.
            isDialogOpen = true;

            PlayersManager.SignIn(slot.input, (userId, canceled) =>
            {
                isDialogOpen = false;

                // Only the same user who signed out restores the slot. Any other user, or a
                // cancelled dialog, is treated as abandoning it.
                if (userId == this.userId)
                {
                    Continue(true);
                }
                else
                {
                    Continue(false);
                }
            });
        }
    }

    void Continue(bool normal)
    {
        // Cleared on every resolution. Only the abandoned in-game branch below sets it back to
        // true.
        slot.ignoreDisconnect = false;

        SetInteractable(false);
        continueFillImage.fillAmount = 0;

        if (isInMenu)
        {
            if (slot.isMain)
            { // Reload save data when reconnecting main user

                SavesManager.WaitForUserStorage(success =>
                { // After waiting for save data to load

                    if (slot == null)
                        return;

                    Hide(false);

                    if (!normal)
                    {
                        PlayersManager.ClearSlot(slot.index);
                        // Dropping a slot means joystick assignments are recalculated for the
                        // slots that remain.
                        ControllerManager.instance.FixAssignedJoystickIds();
                    }

                    slot = null;
                    userId = -1;
                });
            }
            else
            {
                Hide(false);

                if (!normal)
                {
                    PlayersManager.ClearSlot(slot.index);
                    ControllerManager.instance.FixAssignedJoystickIds();
                }

                slot = null;
                userId = -1;
            }

            CheckGamepads();
        }
        else
        {
            // Play resumes after any normal recovery, or when a non-main player abandons after a
            // disconnect. Any other abandonment in a game, or the main player's case, goes back to
            // the menu scene.
            if (normal || (mode == PopupMode.Disconnect && !slot.isMain))
            { 
                SavesManager.WaitForUserStorage(success =>
                {
                    Hide(false);

                    var menu = GameUI.Instance.GetViewByType<PauseMenu>();
                    menu.selectOnShow = 0;
                    
                    if (!normal)
                    {
                        foreach (var slot in PlayersManager.GetActiveSlots(null))
                        {
                            if (slot.isControllerActive)
                            {
                                // Pause-menu control is given to the first remaining active slot
                                // that still has a working controller.
                                menu.slot = slot;
                                break;
                            }
                        }
                    }

                    GameUI.Instance.Pause(true);

                    if (!normal)
                    {
                        slot.ignoreDisconnect = true;
                        // The abandoned player is removed from play, and the ignore flag stops
                        // CheckGamepads from reopening the popup for this slot.
                        slot.info.playerController.SelfDestruct(false);
                    }

                    slot = null;
                    userId = -1;
                });

                CheckGamepads();
            }
            else
            {
                Menu.Load("menu", null);
            }
        }
    }

    void OnGamepadStateChanged(int controllerId, bool isConnected)
    {
        if (!popupEnabled)
            return;

        if (!isVisible && !isConnected && canOpen)
        {
            slot = PlayersManager.GetSlotByController(controllerId);
            if (slot != null)
            {
                if (!isInMenu)
                    GameUI.Instance.Pause(false);
                parent.Show("Disconnect", false);
                instance.SetMode(PopupMode.Disconnect);
            }
        }
        else if (slot != null && isConnected && slot.input.controllers.GetController(ControllerType.Joystick, controllerId) != null)
        {
            Continue(true);
        }
    }

    void OnUserSignedIn(int userId)
    {
        if (!popupEnabled)
            return;

        if (slot != null && !isDialogOpen && userId == this.userId)
        {
            Continue(true);
        }
    }

    void OnUserSignedOut(int userId)
    {
        if (!popupEnabled)
            return;

        if (!isVisible && canOpen)
        {
            slot = PlayersManager.GetSlotByUserId(userId);
            if (slot != null)
            {
                // Remembered so that a later sign-in or sign-in dialog can check that the same
                // user came back.
                this.userId = userId;
                if (!isInMenu)
                    GameUI.Instance.Pause(false);
                parent.Show("Disconnect", false);
                SetMode(PopupMode.SignOut);
            }
        }
    }

    public void SetMode(PopupMode mode)
    {
        this.mode = mode;

        // Picks one of four graphics: disconnect 0, sign-out 1, plus 2 for the main player. For
        // example, the main player signing out shows state 3.
        graphicState.SetState((int)mode + (slot.isMain ? 2 : 0), false);
    }
}
