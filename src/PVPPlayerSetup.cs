/*
 * Drives one player's panel in the local PVP lobby. When the slot is empty it shows a join prompt
 * and fades the background to transparent. When a player is present it shows their name, loadout
 * class and team, along with the arrow, ready, leave and account buttons. Button handlers change
 * shared state through PlayersManager and PVPDatabase, and each frame OnUpdate reads that state
 * back into the UI. The owning menu sets menu and slot before this view starts receiving clicks or
 * updates.
 */
using Selnoto.PVP;
using UnityEngine;
using UnityEngine.UI;

public class PVPPlayerSetup : MenuView
{
    [HideInInspector]
    public PVPSetupMenu menu;

    public Text userName;
    public Text className;
    public Text teamName;

    public UIButton leftArrowButton;
    public UIButton rightArrowButton;
    public UIButton upArrowButton;
    public UIButton downArrowButton;
    public UIButton readyButton;
    public UIButton leaveButton;
    public UIButton signInButton;
    public UIButton switchUserButton;

    public Color readyColor;
    public Color notReadyColor;
    public Image background;

    public GameObject joinPrompt;
    public GameObject playerSetup;

    /// <summary>
    /// Readiness lives only in the ready button's selection flag, so setting it to false (as the
    /// menu's OnShow does) also clears the button's selected look.
    /// </summary>
    public bool readyState
    {
        get { return readyButton.isSelected; }
        set { readyButton.isSelected = value; }
    }


    private UIButton uiButton_;
    public  UIButton  uiButton
    {
        // Fetched lazily and cached, so the GetComponent lookup runs once. The menu reads it on
        // the first slot before Initialize.
        get { return uiButton_ ?? (uiButton_ = GetComponent<UIButton>()); }
    }

    protected override void OnInitialize()
    {
        // Flips readiness, then calls UpdateState so the button visuals match. The sound is picked
        // from the new value.
        readyButton.onClick += (b)=>{
            readyState = !readyState;
            readyButton.UpdateState();
            MenuSounds.Play(readyState ? MenuSounds.Event.Ready : MenuSounds.Event.NotReady);
        };

        leaveButton.onClick += (b)=>{
            MenuSounds.Play(MenuSounds.Event.PlayerLeaves);
            readyButton.Deselect(true);
            // When the main player leaves, every other player is cleared, every panel is reset to
            // the empty look, and the menu returns to MainMenu. Any other player frees only their
            // own slot.
            if(slot.isMain)
            {
                PlayersManager.ClearOtherPlayers();
                foreach (PVPPlayerSetup p in menu.playerSlots)
                    p.UpdateUINoPlayer();
                menu.parent.Show("MainMenu");
            }
            else
                PlayersManager.ClearSlot(slot.index);
        };

        signInButton.onClick += (b)=>{
            // A ready player cannot change account until they unready.
            if(readyState)
                return;
            MenuSounds.Play(MenuSounds.Event.SwitchUser);
            PlayersManager.SignIn(slot.input, (userId,canceled)=>{
                // A result of -1 or the slot's current user is ignored, so cancelling or choosing
                // the same account changes nothing.
                if(userId != -1 && userId != slot.GetUserId())
                {
                    // To patch a bug that causes configuration data not being loaded correctly, switching users will just load the new user's preferences.
                    if(slot.isMain)
                    {
                        menu.root.Show("Loading");

                        PlayersManager.SetUser(slot, userId);
                        // MainMenu is shown again whatever the success flag says, once the save
                        // list wait completes.
                        SavesManager.WaitForSaveList((success)=>{
                            menu.root.Show("MainMenu");
                        });
                    }
                    else
                        PlayersManager.SetUser(slot, userId);
                }
            });
        };

        leftArrowButton.onClick += (b)=>{
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
            // Steps the preferred loadout for this slot index by -1 or +1. PVPDatabase does the
            // wrapping.
            PVPDatabase.ChangeLoadout(slot.index, -1);
        };
        rightArrowButton.onClick += (b)=>{
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
            PVPDatabase.ChangeLoadout(slot.index, 1);
        };

        upArrowButton.onClick += (b)=>{
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
            // Cycles the team upward with wraparound. With maxTeams 4, team 3 goes to 0.
            slot.info.teamID = slot.info.teamID + 1 > PVPDatabase.CurrentRuleset.maxTeams - 1 ? 0 : slot.info.teamID + 1;
        };
        downArrowButton.onClick += (b)=>{
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
            // Cycles downward with wraparound. With maxTeams 4, team 0 goes to 3.
            slot.info.teamID = slot.info.teamID - 1 < 0 ? PVPDatabase.CurrentRuleset.maxTeams - 1 : slot.info.teamID - 1;
        };

        uiButton.Select(UIButton.SelectedWith.Script, true);
    }

    protected override void OnUpdate()
    {
        // While the menu is not interactable, for example after it locks itself to start the
        // match, the panels stop refreshing.
        if(!menu.isInteractable) return;

        if(!slot.isActive)
        {
            UpdateUINoPlayer();
            return;
        }

        if(slot.isActive)
        {
            joinPrompt.SetActive(false);
            playerSetup.SetActive(true);

            userName.text = slot.name;

            // The account buttons exist only on Xbox One. Sign-in appears when the slot has no
            // user (id -1). Switch-user appears only when sign-in is hidden, so it must be set
            // after sign-in, whose activeSelf it reads.
            signInButton.gameObject.SetActive(Application.platform == RuntimePlatform.XboxOne && slot.GetUserId() == -1 && !readyState);
            switchUserButton.gameObject.SetActive(Application.platform == RuntimePlatform.XboxOne && signInButton.gameObject.activeSelf == false && !readyState);

            // The class label comes from the loadout list, indexed by this slot's preferred
            // loadout.
            className.text = PVPDatabase.Instance.loadouts[PVPDatabase.preferredLoadouts[slot.index]].name;

            // Arrows are shown only while this panel is focused. Up and down appear only in Team
            // games, because they change the team.
            upArrowButton.gameObject.SetActive(uiButton.isSelected && PVPDatabase.CurrentRuleset.gameType == PVPGameType.Team);
            downArrowButton.gameObject.SetActive(uiButton.isSelected && PVPDatabase.CurrentRuleset.gameType == PVPGameType.Team);
            leftArrowButton.gameObject.SetActive(uiButton.isSelected);
            rightArrowButton.gameObject.SetActive(uiButton.isSelected);

            slot.info.useTeamColor = PVPDatabase.CurrentRuleset.gameType == PVPGameType.Team;
            // FFA has no teams, so the label reads "CLASS" instead of a team name.
            teamName.text = PVPDatabase.CurrentRuleset.gameType == PVPGameType.FFA ? "CLASS" : Core.Instance.teamNames[slot.info.teamID];

            // The colour eases each frame toward a tone halfway between translucent black and the
            // player or team colour. Unscaled time keeps this fade running when timeScale is 0. At
            // 60 fps, about 17% of the remaining gap closes each frame.
            if(PVPDatabase.CurrentRuleset.gameType == PVPGameType.FFA)
                background.color = Color.Lerp(background.color, Color.Lerp(new Color(0, 0, 0, 0.25f), Core.Instance.playerColors[slot.index].mainColor, 0.5f), Time.unscaledDeltaTime * 10f);
            else if(PVPDatabase.CurrentRuleset.gameType == PVPGameType.Team)
                background.color = Color.Lerp(background.color, Color.Lerp(new Color(0, 0, 0, 0.25f), Core.Instance.teamColors[slot.info.teamID].mainColor, 0.5f), Time.unscaledDeltaTime * 10f);
        }
        else
            UpdateUINoPlayer();
    }

    /// <summary>
    /// Empty-slot look: join prompt on, setup and team arrows off, team text cleared, background
    /// easing to fully transparent.
    /// </summary>
    private void UpdateUINoPlayer()
    {
        joinPrompt.SetActive(true);
        playerSetup.SetActive(false);

        upArrowButton.gameObject.SetActive(false);
        downArrowButton.gameObject.SetActive(false);

        teamName.text = "";
        background.color = Color.Lerp(background.color, new Color(0, 0, 0, 0), Time.unscaledDeltaTime * 10f);
    }
}
