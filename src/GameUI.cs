/*
 * Owns the in-game pause flow and the UI fades. OnUpdate watches every player for the Pause button
 * while a game runs, gives the first presser's slot to the pause menu and calls Pause, which
 * freezes time and audio, blurs the camera and shows or hides the pause views. Unpause reverses
 * those steps and sets the input skip flag that OnUpdate checks first. The static Instance and the
 * popup and pause-menu references are resolved on first use.
 */
using UnityEngine;

public class GameUI : MenuView
{
    static GameUI instance;
    public static GameUI Instance
    {
        get
        {
            if(null == instance)
            {
                // With no instance yet, the scene's GameUI is found and initialized; OnInitialize
                // is the only code here that assigns instance, and a scene without a GameUI makes
                // this line throw.
                FindObjectOfType<GameUI>().RootInitialize();
            }
            return instance;
        }
    }

    MenuView disconnectPopup_;
    MenuView disconnectPopup
    {
        get
        {
            if(null == disconnectPopup_)
            {
                disconnectPopup_ = GetViewByName("Disconnect");
            }
            return disconnectPopup_;
        }
    }

    PauseMenu pauseMenu_;
    PauseMenu pauseMenu
    {
        get
        {
            return pauseMenu_ ?? (pauseMenu_ = GetViewByType<PauseMenu>());
        }
    }

    bool pauseUIVisible
    {
        get
        {
            // Looked up again on every read, unlike the cached pauseMenu.
            return  GetViewByType<PauseMenu>().isVisible || GetViewByType<SettingsMenu>().isVisible;
        }
    }

    public UIFade menuUIFade;

    public UIFade gameUIFade;

    public TutorialPopups tutorialPopupsPrefab;

    protected override void OnInitialize()
    {
       instance = this;
       if(!Singleton<Game>.Instance.isCompetitve && Session.current.currentLevel.isTutorial)
        {
            Instantiate(tutorialPopupsPrefab, transform);
        }
    }

    protected override void OnUpdate()
    {
        // Checks run in order: input skip flag, loading screen, open tutorial popup; any one of
        // them blocks pause input for the frame.
        if(Core.skipInputFrame)
        {
            return;
        }

        if(LoadingScreen.instance != null)
        {
            return;
        }

        if(Singleton<TutorialPopups>.Exists && Singleton<TutorialPopups>.Instance.isVisible) 
        {
            return;
        }

        if(Game.isStarted && !Game.isPostGame && !disconnectPopup.isVisible)
        {
            if(Singleton<Game>.Instance.gameState != Game.GameState.Paused && !Game.isEndScreenOpen)
            {
                PlayerSlot slot = null;
                // Only the first player in list order whose Pause is pressed this frame counts,
                // and that slot is the one the pause menu gets.
                foreach(var player in Singleton<Game>.Instance.players)
                {
                    if(player.info.input.GetButtonDown("Pause"))
                    {
                        slot = player.info.slot;
                        break;
                    }
                }
                if(slot != null)
                {
                    pauseMenu.slot = slot;
                    Pause();
                }
            }
        }
    }

    public void Pause(bool showUI = true)
    {
        // Returns only when pausing is disallowed and the requested visibility already matches;
        // e.g. canPause false, pause UI hidden and showUI true still pauses.
        if(!Game.canPause && showUI == pauseUIVisible) return;
        Singleton<Game>.Instance.gameState = Game.GameState.Paused;
        CCursor.SetCursor(CCursor.Type.Cursor);
        AudioCore.Pause();
        // A timeScale of 0 halts scaled time, so anything waiting on WaitForSeconds stops until
        // Unpause sets it back to 1.
        Time.timeScale = 0f;
        Singleton<CameraController>.Instance.EnableBlur();
        if(showUI)
        {
            Show("Pause", false);
        }
        else
        {
            // showUI false leaves the game paused with both the pause and settings views hidden.
            Hide("Pause", false);
            Hide("Settings", false);
        }
    }

    public void Unpause()
    {
        // Has no effect once the game is in post-game.
        if(Game.isPostGame) return;
        Settings.current.Save();
        Time.timeScale = 1f;
        Singleton<Game>.Instance.gameState = Game.GameState.Running;
        CCursor.SetCursor(CCursor.Type.Crosshair);
        AudioCore.UnPause();
        Singleton<CameraController>.Instance.DisableBlur();
        Hide("Pause", false);        
        // Pause-menu control returns to the main slot until another player pauses.
        pauseMenu.slot = PlayersManager.mainSlot;
        // OnUpdate returns at once while this flag is set, so no pause input is read until the
        // flag is cleared elsewhere.
        Core.skipInputFrame = true;
    }
}
