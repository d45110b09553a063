/*
 * Runs the local PVP lobby. It builds a scrolling list of game-setting toggles bound to
 * PVPDatabase values, and clones the first player panel once per possible player. Input is routed
 * between the settings list (Game mode) and the first player panel (Player mode). Each frame it
 * assigns newly joining controllers to free slots. When every active slot is ready it fades out
 * and loads the match through the loading scene. OnShow resets readiness and reloads every toggle
 * from the stored settings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Selnoto.PVP;

public class PVPSetupMenu : MenuView
{
    public enum SettingsMode
    {
        Player,
        Game
    }

    public PVPPlayerSetup[] playerSlots;

    /// <summary>
    /// Maps for the current game mode, in the same order as the LEVEL toggle's items. The map
    /// toggle's index refers to this list.
    /// </summary>
    private List<PVPMap> currentGameModeMaps;

    public UIFade uiFade;

    /// <summary>
    /// Index of the last selected setting, restored when PrevCategory returns focus from the player
    /// panel.
    /// </summary>
    public int selectedSetting;

    public ListToggleItem toggleTemplate;
    public ListIntToggleItem intToggleTemplate;
    public ContentScroll settingsScroll;
    public UIScroll settingsUIScroll;
    
    /// <summary>
    /// changeCooldown and lastChangeTime are not read anywhere in this class.
    /// </summary>
    private float changeCooldown = 0.25f, lastChangeTime;

    public SettingsMode settingsMode;

    protected override void OnInitialize()
    {
        // Both are declared first because the game-mode callbacks rebuild the LEVEL toggle. They
        // reach it through GetSettingItem, which works because OnShow fires onLoadValue only after
        // every toggle exists.
        ListToggleItem gameMode = null, map = null;

        gameMode = CreateToggle("GAME MODE", PVPGameModifierSettings.GameModifierType.gameMode, (value)=>{
            // The toggle gives the new mode's index; ChangeGameMode would take it as a step.
            PVPDatabase.preferredGameMode = value;
            OnGameModeChanged();
        },
        (item)=>{
            (item as ListToggleItem).selectedIndex = PVPDatabase.preferredGameMode;
            // Loading the game mode also refreshes the map list, so the LEVEL items always match
            // the stored mode.
            OnGameModeChanged();
        });

        for(int i = 0;i < PVPDatabase.Instance.gameModes.Count;i++)
            gameMode.items.Add(PVPDatabase.Instance.gameModes[i].gameModeName);

        map = CreateToggle("LEVEL", PVPGameModifierSettings.GameModifierType.map, (value)=>{
            // An index outside the list falls back to the first map of the mode.
            if(value >= 0 && value < currentGameModeMaps.Count)
                PVPDatabase.SelectMap(currentGameModeMaps[value]);
            else
                PVPDatabase.SelectMap(currentGameModeMaps[0]);
        },
        (item)=>{
            (item as ListToggleItem).selectedIndex = 0;
        });

        var scoreLimit = CreateIntToggle("SCORE LIMIT", PVPGameModifierSettings.GameModifierType.scoreLimit, 0, 100, (value)=>{
            // One value sets both the player and team score limits. The loader reads back only the
            // player limit.
            PVPDatabase.gameModifiers.playerScoreLimit = PVPDatabase.gameModifiers.teamScoreLimit = value;
        },
        (item)=>{
            (item as ListIntToggleItem).value = PVPDatabase.gameModifiers.playerScoreLimit;
        });
        // 0 displays as "Unlimited".
        scoreLimit.getDisplayValue = (item)=>{ return item.value == 0 ? "Unlimited" : item.value.ToString(); };

        var timeLimit = CreateIntToggle("TIME LIMIT", PVPGameModifierSettings.GameModifierType.timeLimit, 0, 600, (value)=>{
            PVPDatabase.gameModifiers.timeLimit = value;
        },
        (item)=>{
            (item as ListIntToggleItem).value = (int)PVPDatabase.gameModifiers.timeLimit;
        });
        timeLimit.step = 1;
        // Seconds shown as mm:ss, so 125 gives "02:05" and 600 gives "10:00". 0 shows "Unlimited".
        timeLimit.getDisplayValue = (item)=>{ System.TimeSpan t = System.TimeSpan.FromSeconds(item.value); return item.value > 0 ? t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00") : "Unlimited"; };
        

        var maxHP     = CreateIntToggle("PLAYER HEALTH", PVPGameModifierSettings.GameModifierType.startingHealth, 1, 1000, (value)=>{
            // The toggle works in percent and the stored value is a multiplier, so 150 becomes
            // 1.5. RoundToInt on load means 1.5 reads back as 150.
            PVPDatabase.gameModifiers.playerHealthMultiplier = value / 100f;
        },
        (item)=>{
            (item as ListIntToggleItem).value = Mathf.RoundToInt(PVPDatabase.gameModifiers.playerHealthMultiplier * 100.0f);
        });
        maxHP.getDisplayValue = (item)=>{ return item.value.ToString() + "%"; };

        var friendlyFire = CreateIntToggle("FRIENDLY FIRE", PVPGameModifierSettings.GameModifierType.friendlyFireMultiplier, 0, 1000, (value)=>{
            // Same percent-to-multiplier mapping as health, from 0 to 1000 percent (0x to 10x).
            PVPDatabase.gameModifiers.friendlyFireMultiplier = value / 100f;
        },
        (item)=>{
            (item as ListIntToggleItem).value = Mathf.RoundToInt(PVPDatabase.gameModifiers.friendlyFireMultiplier * 100.0f);
        });
        friendlyFire.getDisplayValue = (item)=>{ return item.value.ToString() + "%"; };

        var respawnTime = CreateIntToggle("RESPAWN TIME", PVPGameModifierSettings.GameModifierType.spawnTime, 0, 60, (value)=>{
            PVPDatabase.gameModifiers.respawnTime = value;
        },
        (item)=>{
            (item as ListIntToggleItem).value = (int)PVPDatabase.gameModifiers.respawnTime;
        });
        respawnTime.step = 1;
        // Always shown as mm:ss, so 0 shows "00:00" and 45 shows "00:45".
        respawnTime.getDisplayValue = (item)=>{ System.TimeSpan t = System.TimeSpan.FromSeconds(item.value); return t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00"); };

        var abilities = CreateToggle("ABILITIES", PVPGameModifierSettings.GameModifierType.enableAbilities, (value)=>{
            // Item 0 is "Disabled" and item 1 is "Enabled". Any non-zero index enables abilities,
            // so the Add order below must keep that mapping.
            PVPDatabase.gameModifiers.enableAbilities = value != 0;
        },
        (item)=>{
            (item as ListToggleItem).selectedIndex = PVPDatabase.gameModifiers.enableAbilities ? 1 : 0;
        });
        abilities.items.Add("Disabled");
        abilities.items.Add("Enabled");

        var itemDropRate = CreateIntToggle("ITEM DROP RATE", PVPGameModifierSettings.GameModifierType.itemDropRate, 0, 100, (value)=>{
            // Percent to fraction: 25 becomes 0.25. The loader multiplies by 100 and truncates to
            // int.
            PVPDatabase.gameModifiers.itemDropRate = value * 0.01f;
        },
        (item)=>{
            (item as ListIntToggleItem).value = (int)(PVPDatabase.gameModifiers.itemDropRate * 100);
        });
        itemDropRate.getDisplayValue = (item)=>{ return item.value + "%"; };

        var artilleryDropRate = CreateIntToggle("ARTILLERY RATE", PVPGameModifierSettings.GameModifierType.trapRate, 0, 100, (value)=>{
            PVPDatabase.gameModifiers.trapRate = value * 0.01f;
        },
        (item)=>{
            (item as ListIntToggleItem).value = (int)(PVPDatabase.gameModifiers.trapRate * 100);
        });
        artilleryDropRate.getDisplayValue = (item)=>{ return item.value + "%"; };

        // The templates are hidden only after all clones exist. Instantiate copies the active
        // state, so hiding them first would make every clone inactive.
        toggleTemplate.gameObject.SetActive(false);
        intToggleTemplate.gameObject.SetActive(false);

        settingsScroll.uiScroll.onScroll += ScrollContent;

        // Slot 0 is the panel already in the scene. The others are cloned from it into the same
        // parent, and their scale is reset to 1 because reparenting can change it. The playerSlots
        // array must have at least maxPlayers entries.
        for(int p = 0;p < PlayersManager.maxPlayers;p++)
        {
            if(p > 0)
            {
                playerSlots[p] = Object.Instantiate(playerSlots[0]);
                playerSlots[p].transform.SetParent(playerSlots[0].transform.parent);
                playerSlots[p].transform.localScale = Vector3.one;
            }
            playerSlots[p].menu = this;
            playerSlots[p].slot = PlayersManager.GetSlot(p);
            children.Add(playerSlots[p]);
        }

        // Focusing the first player panel clears the settings selection and switches input to
        // Player mode.
        playerSlots[0].uiButton.onSelect += (b)=>{
            UIButton.DeselectAll(settingsScroll.list.items);
            settingsMode = SettingsMode.Player;
        };
    }

    private void ScrollContent(float scrollValue)
    {
        // Converts a scroll delta into a fraction of the scrollable height. With content 800 tall
        // and a viewport 300 tall, a delta of 1 moves the value by 50/500 = 0.1, clamped to the
        // range 0 to 1.
        settingsScroll.value = Mathf.Clamp01(settingsScroll.value - scrollValue * 50f / (settingsScroll.content.GetComponent<RectTransform>().rect.height - settingsScroll.GetComponent<RectTransform>().rect.height));
    }

    private void OnGameModeChanged()
    {
        // Rebuilds the LEVEL toggle for the current mode. The previously chosen map is remembered
        // by its index in the old list and reselected if the new list contains it. Otherwise the
        // first map is selected.
        ListToggleItem mapElement = GetSettingItem<ListToggleItem>(PVPGameModifierSettings.GameModifierType.map);
        mapElement.items.Clear();

        PVPMap map = null;
        if(currentGameModeMaps != null && mapElement.selectedIndex < currentGameModeMaps.Count && mapElement.selectedIndex >= 0)
            map = currentGameModeMaps[mapElement.selectedIndex];

        currentGameModeMaps = PVPDatabase.GetMaps(PVPDatabase.CurrentRuleset.gameMode);

        int currentFocusedIndex = 0;
        foreach(PVPMap m in currentGameModeMaps)
        {
            mapElement.items.Add(m);
            if(null != map && m == map)
                currentFocusedIndex = mapElement.items.Count - 1;
        }

        mapElement.Select(currentFocusedIndex);
    }

    private T GetSettingItem<T>(PVPGameModifierSettings.GameModifierType modifierType) where T : MonoBehaviour
    {
        // Linear search by modifier type. It returns the first match's component T, or null when
        // no item has that type.
        for(int i = 0;i < settingsScroll.list.count;i++)
            if(settingsScroll.list.Get<PVPGameModifierSettings>(i).modifierType == modifierType)
                return settingsScroll.list.Get<T>(i);

        return default(T);
    }

    /// <summary>
    /// The label is both the visible text and the button id. Every setting shares
    /// OnSelectedChanged, so selecting it moves input into Game mode.
    /// </summary>
    private ListToggleItem CreateToggle(string label, PVPGameModifierSettings.GameModifierType modifierType, System.Action<int> onValueChanged, System.Action<ListItem> onLoadValue)
    {
        ListToggleItem item = Object.Instantiate(toggleTemplate);
        item.GetComponent<PVPGameModifierSettings>().modifierType = modifierType;
        item.textElement.text = label;
        item.uiButton.id = label;

        item.onValueChanged += onValueChanged;
        item.onLoadValue += onLoadValue;

        settingsScroll.list.Add(item.transform, false);
        item.uiButton.onSelectedChanged += OnSelectedChanged;

        return item;
    }

    private ListIntToggleItem CreateIntToggle(string label, PVPGameModifierSettings.GameModifierType modifierType, int min, int max, System.Action<int> onValueChanged, System.Action<ListItem> onLoadValue)
    {
        ListIntToggleItem item = Object.Instantiate(intToggleTemplate);
        item.GetComponent<PVPGameModifierSettings>().modifierType = modifierType;
        item.textElement.text = label;
        item.uiButton.id = label;
        item.min = min;
        item.max = max;
        item.onValueChanged += onValueChanged;
        item.onLoadValue += onLoadValue;

        settingsScroll.list.Add(item.transform, false);
        item.uiButton.onSelectedChanged += OnSelectedChanged;

        return item;
    }

    private void OnSelectedChanged(UIButton button)
    {
        // Selecting a setting switches to Game mode, remembers its index, unfocuses the player
        // panel and scrolls the item into view. The sound plays only when selectedWith is the
        // enum's default value.
        if(button.isSelected)
        {
            settingsMode = SettingsMode.Game;
            selectedSetting = UIButton.SelectedIndex(settingsScroll.list.items);
            playerSlots[0].uiButton.Deselect(false);

            settingsScroll.ScrollToView(button.rectTransform.localPosition, button.rectTransform.rect.size);

            if(button.selectedWith != default(UIButton.SelectedWith))
                return;
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
        }
    }

    void OnEnable()
    {
        // Removing before adding keeps the handler from being registered twice across repeated
        // enables.
        PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
        PlayersManager.onPlayerSlotChanged += OnPlayerSlotChanged;
    }

    void OnDisable()
    {
        PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
    }

    void OnDestroy()
    {
        // Unsubscribes from the static event, so a destroyed menu is never called back.
        OnDisable();
    }

    private void OnPlayerSlotChanged(PlayerSlot playerSlot)
    {
        // With no main player left, the lobby closes back to the title screen.
        if(PlayersManager.mainSlot == null)
            parent.Show("TitleScreen");
    }

    protected override void OnShow()
    {
        // Readiness is cleared first, because OnUpdate starts the match as soon as all active
        // slots are ready.
        for(int i = 0;i < PlayersManager.maxPlayers;i++)
            playerSlots[i].readyState = false;

        parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(false, false);
        TitleStateManager.SetState(TitleState.PVPLobby);

        // Each setting pulls its value from PVPDatabase through its onLoadValue callback. The
        // game-mode loader also rebuilds the map list.
        foreach(RectTransform t in settingsScroll.list.items)
        {
            ListItem item = t.GetComponent<ListItem>();
            if (item.onLoadValue != null)
                item.onLoadValue(item);
        }
    }

    protected override void OnUpdate()
    {
        // Join detection runs only while fewer players are active than the maximum. A null
        // controller (no join this frame) is ignored further down.
        if(PlayersManager.GetActivePlayerCount() < PlayersManager.maxPlayers)
            SetPlayerToNextFreeSlot(ControllerManager.DetectJoin());

        if(settingsMode == SettingsMode.Game)
        {
            if(input.GetButtonDown(RewiredActions.Up))
                UIButton.SelectPrev(settingsScroll.list.items);
            else if(input.GetButtonDown(RewiredActions.Down))
                UIButton.SelectNext(settingsScroll.list.items);
        }

        // NextCategory moves focus to the first player panel, whose onSelect handler switches to
        // Player mode.
        if(settingsMode == SettingsMode.Game && input.GetButtonDown(RewiredActions.NextCategory))
        {
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
            playerSlots[0].uiButton.Select(UIButton.SelectedWith.Script, false);
        }

        if(settingsMode == SettingsMode.Player && input.GetButtonDown(RewiredActions.PrevCategory))
        {
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
            // PrevCategory reselects the remembered setting and returns to Game mode.
            UIButton.SelectIndex(settingsScroll.list.items, selectedSetting);
            playerSlots[0].uiButton.Deselect(false);

            settingsMode = SettingsMode.Game;
        }

        bool startGame = true;
        // The match starts unless some active slot is not ready. Inactive slots do not count, so
        // if no slot is active, startGame stays true.
        for(int i = 0;i < PlayersManager.maxPlayers;i++)
            if(Singleton<PlayersManager>.Instance.playerSlots[i].isActive && !playerSlots[i].readyState)
            {
                startGame = false;
                break;
            }
        if(startGame)
        {
            // Input is locked and the cursor hidden before the fade. The match scene name is
            // handed to the loading scene, which is loaded once the fade completes.
            SetInteractable(false);
            CCursor.instance.isVisible = false;
            uiFade.FadeIn(()=>{
                TitleStateManager.SetState(TitleState.InPVPGame);
                LoadingScreen.sceneToLoad = "localmultiplayer";
                SceneManager.LoadScene("loading");
            });
        }
    }

    private void SetPlayerToNextFreeSlot(Rewired.Controller controller)
    {
        if(null == controller)
            return;

        PlayerSlot slot = PlayersManager.GetNextFreeSlot();
        if(null == slot)
        {
            Debug.Log("Max player limit already reached!");
            return;
        }
        
        MenuSounds.Play(MenuSounds.Event.PlayerJoins);
        // Binds the controller to the free slot and creates its profile. The completion callback
        // does nothing.
        PlayersManager.SetController(slot, controller);
        PlayersManager.CreatePlayerProfile(slot, ()=>{

        });
        // Raises the flag that QuitPrompt's OnUpdate checks before acting, for the frame the join
        // was detected in.
        Core.skipInputFrame = true;
    }
}
