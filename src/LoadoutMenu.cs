/*
 * Runs the pre-level loadout screen. It keeps one page per player slot plus a separate
 * single-player page, shows whichever set fits the active player count, and lets new controllers
 * join while fewer than four players are in. Each page reports ready changes; once every active
 * player is ready and fuel remains, startGame is set and the next OnUpdate runs the start sequence
 * once, sending events and fading into the loading scene. A static slot-change event keeps the
 * layout in sync and returns to the title screen when the main slot is gone.
 */
using System;
using RENDAREN;
using UnityEngine;
using Rewired;
using MapGenerator;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadoutMenu : MenuView
{
    /// <summary>
    /// Set by OnAllReady; OnUpdate acts on it on a later frame.
    /// </summary>
    [HideInInspector]
    public bool startGame;

    public Text fuelLeftText;

    public NoFuelNotification noFuelNotification;

    protected override void OnInitialize()
    {
        // Generate 3 children from the first PlayerPageManager.
        onePlayerPage = GetChild<PlayerPageManager>(1);
        // Child 1 was taken as the single-player page before cloning; inserting the clones at 1 to
        // 3 pushes it to index 4 and leaves indexes 0 to 3 as per-slot pages, with sibling order
        // matching.
        for (int i = 1; i < 4; i++)
        {
            PlayerPageManager groupMenu = Instantiate((PlayerPageManager)children[0]);
            groupMenu.transform.SetParent(children[0].transform.parent, false);
            groupMenu.transform.SetSiblingIndex(i);
            children.Insert(i, groupMenu);

            groupMenu.SetToIndex(i);
        }

        // The single-player page always serves slot 0.
        onePlayerPage.slot = Singleton<PlayersManager>.Instance.playerSlots[0];
        onePlayerPage.OnReadyStateChanged += OnReadyStateChanged;

        // Set player slot for each child
        for (int i = 0; i < 4; i++)
        {
            PlayerPageManager groupMenu = (PlayerPageManager)children[i];
            groupMenu.slot = Singleton<PlayersManager>.Instance.playerSlots[i];
            groupMenu.OnReadyStateChanged += OnReadyStateChanged;
        }
    }

    protected override void OnShow()
    {
        parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(false, false, false);

        CCursor.SetCursor(CCursor.Type.Cursor);

        // Removing before adding keeps repeated shows from subscribing twice.
        PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
        PlayersManager.onPlayerSlotChanged += OnPlayerSlotChanged;

        TitleStateManager.SetState(TitleState.GameMenu);

        Time.timeScale = 1;

        ShowPlayerSlots();

        // Active slots flagged ignoreDisconnect are cleared on every show, each followed by a
        // refresh of joystick assignments.
        foreach (PlayerSlot playerSlot in Singleton<PlayersManager>.Instance.playerSlots)
        {
            if (playerSlot.isActive && playerSlot.ignoreDisconnect)
            {
                PlayersManager.ClearSlot(playerSlot.index);
                ControllerManager.instance.FixAssignedJoystickIds();
            }
        }
    }

    private void ShowPlayerSlots()
    {
        // Show only first player menu when single playing
        if (PlayersManager.GetActivePlayerCount() == 1)
        {
            // With one active player, only the single-player page shows, and it displays its own
            // fuel text, so the shared one is hidden.
            for (int i = 0; i < 4; i++)
                children[i].Hide();
            onePlayerPage.Show();

            fuelLeftText.gameObject.SetActive(false);
        }
        else
        {
            // Otherwise the four slot pages share the single fuel text.
            onePlayerPage.Hide();
            for (int i = 0; i < 4; i++)
                children[i].Show();

            fuelLeftText.gameObject.SetActive(true);
        }
    }

    protected override void OnHide()
    {
        PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
    }

    /// <summary>
    /// Unsubscribes here too, because the static event would otherwise keep calling into a
    /// destroyed view.
    /// </summary>
    private void OnDestroy()
    {
        OnHide();
    }

    private void OnPlayerSlotChanged(PlayerSlot playerSlot)
    {
        ShowPlayerSlots();
        // Losing the main slot returns everyone to the title screen.
        if (PlayersManager.mainSlot == null)
        {
            Core.returningToSplashScreen = true;
            parent.Show("TitleScreen");
        }
    }

    protected override void OnUpdate()
    {
        // Writes fuel to whichever text is in use, with no decimals, followed by a rich-text
        // suffix.
        Text playerPageFuelLeftText = fuelLeftText.gameObject.activeSelf ? fuelLeftText : onePlayerPage.fuelLeftText;
        if (playerPageFuelLeftText)
            playerPageFuelLeftText.text = Session.current.save.fuel.ToString("0") + " <color=#0000>$</color>";

        // startGameCalled latches so the start sequence runs only once, even though startGame
        // stays true.
        if (startGame && !startGameCalled)
        {
            startGameCalled = true;
            SetInteractable(false);

            CCursor.instance.isVisible = false;

            MenuSounds.Play(MenuSounds.Event.StartGame);
			Singleton<MusicPlayer>.Instance.FadeOut(uiFade.time);
			Singleton<MusicPlayer>.Instance.ChangePlaylist("GAME_" + Singleton<Core>.Instance.locationDatabase.locales[Session.current.currentLevel.locationID].name, "GAME");

            PlayerSlot[] playerSlots = PlayersManager.GetActiveSlots();
            AbilityTree[] abilityTrees = Singleton<Core>.Instance.abilityDatabase.GetAbilityTrees();

            // For each active player, an ability tree counts as full only when every ability in it
            // exists on the player and is full; a tree with no abilities therefore also counts as
            // full.
            for (int i = 0; i < playerSlots.Length; i++)
            {
                foreach (AbilityTree abilityTree in abilityTrees)
                {
                    AbilityInfo[] infos = AbilityDatabase.GetAbilities(abilityTree.name);
                    bool treeFull = true;
                    foreach (AbilityInfo abilityInfo in infos)
                    {
                        Ability ability = playerSlots[i].info.GetAbility(abilityInfo.id);
                        if (ability == null || ability.isFull == false)
                        {
                            treeFull = false;
                            break;
                        }
                    }

                    if (treeFull)
                        CoreUtil.Events.SendAbilityTreeFull(playerSlots[i], abilityTree.name);
                }
            }

            // Level setup, the level-start event and the scene load all wait for the fade to
            // finish.
            uiFade.FadeIn(delegate
            {
                RENDAREN.Level lvl = Session.current.currentLevel;
                lvl.difficultyInfo = ChapterDatabase.GetLevelDifficultyInfo(lvl.levelType);

                // True only with two or more players whose first five parts all equal player 0's;
                // a single player gives false.
                bool sameChips = playerSlots.Length > 1;
                for (int i = 1; i < playerSlots.Length; i++)
                {
                    for (int j = 0; j < 5; j++)
                    {
                        if (playerSlots[i].info.parts[j] != playerSlots[0].info.parts[j])
                        {
                            sameChips = false;
                            break;
                        }
                    }
                }

                // Level kind is sent as 2 for a core level, 1 for a gate level and 0 otherwise.
                CoreUtil.Events.SendLevelStart(
                    "Save",
                    lvl.levelIndex,
                    Session.current.currentLevel.isCoreLevel ? 2 : (Session.current.currentLevel.isGateLevel ? 1 : 0),
                    lvl.ring,
                    Session.current.difficultyLevel,
                    playerSlots.Length,
                    MapGenerator.Locales.LocaleManager.Instance.locales[Session.current.save.locationID].name,
                    sameChips);

                TitleStateManager.SetState(TitleState.InGame);
                LoadingScreen.sceneToLoad = "game";
                SceneManager.LoadScene("loading");
            });
        }

        // A frame flagged by a just-created profile skips join detection.
        if (Core.skipInputFrame)
            return;

        // Join detection is polled only while fewer than four players are active.
        if (PlayersManager.GetActivePlayerCount() < 4)
            SetPlayerToNextFreeSlot(ControllerManager.DetectJoin());
    }

    private void SetPlayerToNextFreeSlot(Controller controller)
    {
        if (controller == null)
            return;

        // With no free slot, the join is logged and ignored.
        PlayerSlot slot = PlayersManager.GetNextFreeSlot();
        if (slot == null)
        {
            Debug.Log("Max player limit already reached!");
            return;
        }

        MenuSounds.Play(MenuSounds.Event.PlayerJoins);

        PlayersManager.SetController(slot, controller);
        // Once the profile callback runs, the slot's page is refreshed and the next frame's join
        // detection is skipped.
        PlayersManager.CreatePlayerProfile(slot, delegate
        {
            GetPlayerPage(slot.index).UpdatePlayer();
            Core.skipInputFrame = true;
        });
    }

    #region Ready Logic

    /// <summary>
    /// In single-player mode only the single-player page is checked; otherwise every active slot
    /// among the four slot pages must be ready, with at least one active.
    /// </summary>
    private void OnReadyStateChanged()
    {
        // Single player mode
        if (PlayersManager.GetActivePlayerCount() == 1)
        {
            if (onePlayerPage.readyState == true)
                OnAllReady();
        }
        // Multiplayer mode
        else
        {
            // All ready
            int playerCount = 0;
            int readyCount = 0;
            for (int i = 0; i < 4; i++)
            {
                if (children[i].slot.isActive)
                {
                    playerCount++;

                    if (((PlayerPageManager)children[i]).readyState)
                        readyCount++;
                }
            }

            if (playerCount > 0 && readyCount == playerCount)
                OnAllReady();
        }
    }

    private void OnAllReady()
    {
        // With no fuel left, the notification shows and the game does not start.
        if (Session.current.save.fuel <= 0)
            noFuelNotification.gameObject.SetActive(true);
        else
            startGame = true;
    }

    /// <summary>
    /// Unreadies every ready page whose slot is active, the single-player page included, and
    /// returns each such page's reserved fuel to the total.
    /// </summary>
    public void CancelAllReadyStates()
    {
        foreach (MenuView child in children)
        {
            if (child.slot.isActive)
            {
                PlayerPageManager pageManager = (PlayerPageManager)child;
                if (pageManager.readyState)
                {
                    pageManager.readyState = false;
                    pageManager.UpdateReadyText();

                    // Add fuel to total
                    FuelManager.AddFuel(pageManager.slot.info.reservedFuel, false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the single-player page for any index when only one player is active.
    /// </summary>
    public PlayerPageManager GetPlayerPage(int index)
    {
        if (PlayersManager.GetActivePlayerCount() == 1)
            return onePlayerPage;

        return GetChild<PlayerPageManager>(index);
    }

    #endregion

    PlayerPageManager onePlayerPage;
    private bool startGameCalled;

    public UIFade uiFade;
}
