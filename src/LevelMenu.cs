/*
 * Runs the between-levels map screen: it shows a holographic map of level nodes for the current
 * location, lets players pick a node by gamepad or mouse, and opens the loadout screen for the
 * chosen level. Each selection change rebuilds Session.current.currentLevel with a random seed and
 * a random layout from the node's chapter, then rebuilds the type label and side-mission rows from
 * that level's objectives. While the save's enemy-turn flag is set, the per-frame update moves
 * deathsquads, spawns any that are due and clears the flag. Changing location regenerates the map
 * and sets changeTime, which drives a fade through a global shader float.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MapGenerator.Locales;
using RENDAREN;

public class LevelMenu : MenuView
{
    public MetamapHolo holoMap;
    public GameObject holoMapRoot;
    public GameObject typeBox;
    public GameObject infoBox;
    public ListLayout infoLayout;
    public Text levelTypeText;
    public Text infoText;
    public Text cellAmountText;
    public Text cityNameText;
    public UIButton nextCityButton;
    public UIButton prevCityButton;
    public UIButton loadoutButton;
    public UIFade loadingIndicator;
    public RectTransform mapBox;
    public Text sideMissionsLabel;
    public ListLayout sideMissionList;
    public RectTransform sideMissionTemplate;
    /// <summary>
    /// Hidden side-mission rows kept for reuse; PoolSideMissionItem fills it and GetSideMissionItem
    /// drains it, so the template is only instantiated when the pool is empty.
    /// </summary>
    private Stack<RectTransform> sideMissionItemPool = new Stack<RectTransform>();
    public Text completedText;
    public Material mapViewMaterial;
    /// <summary>
    /// Seconds the map stays faded after a location change; added to Time.time to set changeTime.
    /// </summary>
    public float cityChangeDuration = 2.0f;

    /// <summary>
    /// Time.time until which the screen counts as transitioning: input and enemy-turn handling
    /// wait, and mapFade moves toward 1 until Time.time passes it.
    /// </summary>
    private float changeTime;
    /// <summary>
    /// Smoothed 0..1 blend sent each frame as _MixValue; the type and info boxes only show when it
    /// is below 0.01.
    /// </summary>
    private float mapFade;
    /// <summary>
    /// Reset on every OnShow, so the intro check in OnUpdate runs once per showing.
    /// </summary>
    private bool tutorialShown;

    /// <summary>
    /// Set by OnEnemyTurnEnd when a deathsquad is on the last completed level; continuing is then
    /// allowed even when that level is the one selected.
    /// </summary>
    public bool deathsquadLevel;

    public GameObject mapView;
    public GameObject waitView;
    /// <summary>
    /// When true, OnMapGenerated ends the fade at once by setting changeTime to now; OnShow sets it
    /// and the first OnMapGenerated clears it.
    /// </summary>
    private bool skipWorldMapView;

    private bool mapGenerated;

    /// <summary>
    /// Read from the save's location data, so the flag persists with the save.
    /// </summary>
    public bool enemyTurn { get { return Session.current.save.locationData.enemyTurn; } }

    public bool isCitySwitchingAllowed
    {
        get
        {
            // Requires locationID to be below the last database entry, plus unlock-all or a
            // location that is completed or not yet started. With 5 locales, locationID 4 hides
            // both buttons.
            return Session.current.save.locationID < Core.Instance.locationDatabase.locales.Count - 1 && (Core.unlockAll || (Session.current.save != null && (Session.current.save.locationData.completed || !Session.current.save.locationData.isStarted)));
        }
    }

    protected override void OnInitialize()
    {
        holoMap.Initialize();
        holoMap.group.OnSelectionChanged += LevelSelectionChanged;
        holoMap.group.OnSelectionChanged += PlaySelectionSound;
        Session.current.metamapGenerated = false;

        // Because && binds tighter than ||, the buttons are wired when there is no save, when both
        // the save's location and preferredCityIndex are below the last entry, or when the
        // final-level override is on.
        if (Session.current.save == null || Session.current.save.locationID < LocaleManager.Instance.locales.Count - 1 && preferredCityIndex < Core.Instance.locationDatabase.locales.Count - 1 || Core.Instance.overrides.showFinalLevelStuffInMetaMap)
        {
            // Steps the location forward and wraps to 0 at the limit. With 4 locales and no
            // override the limit is 3, so IDs cycle 0, 1, 2 and the last locale is skipped; with
            // the override all four cycle.
            prevCityButton.onClick += (UIButton b)=> {
                if (enemyTurn)
                    return;
                if (MetamapHolo.isGenerating)
                    return;
                Session.current.save.locationID += 1;
                if (Session.current.save.locationID >= LocaleManager.Instance.locales.Count - (Core.Instance.overrides.showFinalLevelStuffInMetaMap ? 0 : 1))
                    Session.current.save.locationID = 0;
                OnChangeCityButtonClick();
            };

            // Steps the location back; below 0 it wraps to Count-2, or Count-1 with the override,
            // giving the same range as the other button.
            nextCityButton.onClick += (UIButton b) => {
                if (enemyTurn)
                    return;
                if (MetamapHolo.isGenerating)
                    return;
                Session.current.save.locationID -= 1;
                if (Session.current.save.locationID < 0)
                    Session.current.save.locationID = LocaleManager.Instance.locales.Count - (Core.Instance.overrides.showFinalLevelStuffInMetaMap ? 1 : 2);
                OnChangeCityButtonClick();
            };
        }       
        

        // The template stays hidden; only pooled copies are shown.
        sideMissionTemplate.gameObject.SetActive(false);

        if (loadoutButton)
        {
            loadoutButton.onClick += (UIButton b) =>
            {
                Continue();
            };
        }
    }

    /// <summary>
    /// Called by both city buttons after locationID has changed. It regenerates the map for the new
    /// ID, refreshes the selection, node colours and player icons, and starts a fade window of
    /// cityChangeDuration.
    /// </summary>
    void OnChangeCityButtonClick()
    {
        preferredCityIndex = Session.current.save.locationID;
        UpdateCityName();
        holoMap.Generate(Session.current.save.locationID);
        LevelSelectionChanged();
        holoMap.ColorNodes();
        holoMap.UpdatePlayerIcons();

        // Recomputes deathsquadLevel and node locks for the new map and clears the enemy-turn
        // flag.
        OnEnemyTurnEnd();
        infoBox.SetActive(false);
        typeBox.SetActive(false);
        MenuSounds.Play(MenuSounds.Event.SelectionChanged);
        changeTime = Time.time + cityChangeDuration;
    }

    void UpdateChangeCityButtonState()
    {
        // Both buttons share one rule, so they always show or hide together.
        prevCityButton.gameObject.SetActive(isCitySwitchingAllowed);
        nextCityButton.gameObject.SetActive(isCitySwitchingAllowed);
    }

    protected override void OnShow()
    {
        parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(true);
        CCursor.SetCursor(CCursor.Type.Cursor);

        holoMapRoot.SetActive(true);

        // The map is generated only once per session; later showings reuse it and just refresh
        // colours, icons and selection.
        if (Session.current.save != null && !Session.current.metamapGenerated)
        {
            Session.current.metamapGenerated = true;
            changeTime = Time.time + 3;//leave some time for the map to generate, so it is hidden behind the fade black
            mapGenerated = false;

            holoMap.Generate(Session.current.save.locationID);
            // A new save is written once, right after its first map generation, and is then no
            // longer marked new.
            if (Session.current.save.isNewSave)
            {
                Session.current.Save();
                Session.current.save.isNewSave = false;
            }
        }

        infoBox.SetActive(false);
        typeBox.SetActive(false);

        holoMap.gameObject.SetActive(true);
        holoMap.ColorNodes();
        holoMap.UpdatePlayerIcons();


        LevelSelectionChanged();

        if (Session.current.save != null)
            cellAmountText.text = Session.current.save.fuel.ToString("0") + " <color=#00000000>$</color>";

        UpdateCityName();

        // Removing before adding keeps a single subscription when the view is shown repeatedly.
        PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
        PlayersManager.onPlayerSlotChanged += OnPlayerSlotChanged;

        TitleStateManager.SetState(TitleState.GameMenu);

        tutorialShown = false;

        skipWorldMapView = true;
        if (skipWorldMapView)
        {
            // The loading indicator shows and the map view is hidden until OnMapGenerated turns
            // them back.
            loadingIndicator.FadeIn();
            if (mapView && waitView)
            {
                mapView.SetActive(false);
            }
        }

        preferredCityIndex = Session.current.save.locationID;

        // When no generation is running, setup finishes immediately in this call.
        if (!MetamapHolo.isGenerating)
        {
            OnMapGenerated();
        }

        UpdateChangeCityButtonState();




        foreach (PlayerSlot slot in PlayersManager.Instance.playerSlots)
        {
            // Slots that are active but flagged ignoreDisconnect are cleared and joystick IDs
            // reassigned before the gamepad check below.
            if (slot.isActive && slot.ignoreDisconnect)
            {
                PlayersManager.ClearSlot(slot.index);
                ControllerManager.instance.FixAssignedJoystickIds();
            }
        }

        DisconnectPopup.CheckGamepads();

        if (completedText)
            completedText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Also drops the slot-change subscription so a hidden menu does not react.
    /// </summary>
    protected override void OnHide()
    {
        holoMapRoot.SetActive(false);
        PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
        holoMap.gameObject.SetActive(false);
    }
   
    void OnPlayerSlotChanged(PlayerSlot playerSlot)
    {
        // If the main slot is gone, the game returns to the title screen and the level text is not
        // refreshed.
        if (PlayersManager.mainSlot == null)
        {
            Core.returningToSplashScreen = true;
            parent.Show("TitleScreen");
            return;
        }
        UpdateLevelDescription();
        holoMap.UpdatePlayerIcons();
    }

    protected override void OnBGUpdate()
    {
        holoMap.group.enabled = isInteractable;
        // The node group stays enabled while the view is interactable, but its input is also
        // blocked during an enemy turn.
        holoMap.group.inputEnabled = isInteractable && !enemyTurn;
    }

    /// <summary>
    /// Finds the first deathsquad on the last completed level; if one exists, every node except
    /// that level is locked. With no match, node locks are left as they were. It then refreshes the
    /// selection and clears the enemy-turn flag.
    /// </summary>
    void OnEnemyTurnEnd()
    {
        deathsquadLevel = false;
        foreach (Metamap.Deathsquad deathsquad in holoMap.deathsquads)
        {
            if (deathsquad.levelIndex == Session.current.save.lastCompletedLevel)
            {
                deathsquadLevel = true;
                foreach (Metamap.LevelNode node in holoMap.levels)
                {
                    node.nodeItem.locked = node.levelIndex != Session.current.save.lastCompletedLevel;
                }
                break;
            }
        }
        LevelSelectionChanged();

        Session.current.save.locationData.enemyTurn = false;
    }

    /// <summary>
    /// True while changeTime is in the future or the map is still generating; static so other code
    /// can read it.
    /// </summary>
    public static bool isTransitioning
    {
        get;
        private set;
    }

    protected override void OnUpdate()
    {

        // Boxes appear only once the fade has nearly reached zero.
        bool isInfoBoxVisible = mapFade < 0.01f;

        typeBox.SetActive(isInfoBoxVisible &&!string.IsNullOrEmpty(levelTypeText.text)); 
        if(completedText)
            completedText.gameObject.SetActive(Session.current.save.locationData.completed);
        infoBox.SetActive(isInfoBoxVisible && sideMissionList.count > 0);

        if(loadoutButton)
            loadoutButton.gameObject.SetActive(Session.current.save.selectedLevel != Session.current.save.lastCompletedLevel || deathsquadLevel);

        isTransitioning = changeTime > Time.time || MetamapHolo.isGenerating;
        if (!isTransitioning)
        {
            // Runs in the first frame after the transition ends. OnEnemyTurnEnd clears the flag,
            // so deathsquads move only once per enemy turn.
            if (enemyTurn)
            {
                //move deathsquads 
                foreach (Metamap.Deathsquad deathsquad in holoMap.deathsquads)
                {
                    deathsquad.MoveToNextLevel();
                }

                foreach (MetamapDifficultyData.DeathsquadData ndd in ChapterDatabase.GetMetamapDifficultyData(Session.current.save).deathsquads)
                {
                    // A deathsquad spawns when its spawnDelay equals the completed-level count, so
                    // a delay of 2 spawns it right after the second completed level.
                    if (Session.current.save.locationData.levelsCompleted == ndd.spawnDelay)
                    {
                        holoMap.CreateDeathsquad(ndd);
                    }
                }

                OnEnemyTurnEnd();
            }
            else
            {
                // On the first frame of a showing, if the intro has never been seen, the settings
                // are marked and saved, the intro opens and the rest of the frame is skipped.
                if (!tutorialShown)
                {
                    tutorialShown = true;
                    if (!Settings.current.metamapIntro)
                    {
                        Settings.current.metamapIntro = true;
                        Settings.current.Save();

                        root.Show("IntroMetamap");
                        return;
                    }
                }

                if (CInput.GetButtonDown(CInput.CANCEL))
                {
                    root.Show("IntroMetamap");
                    return;
                }

                if (input.GetButtonDown(Controls.Action.Submit))
                {
                    if (Session.current.save.selectedLevel != Session.current.save.lastCompletedLevel || deathsquadLevel)
                    {
                        Continue();
                    }
                }

                // The click is projected onto the map plane, and the nearest node within 2 units
                // is used; locked nodes are ignored. Clicking the already selected node continues,
                // and any other node becomes selected.
                if (input.controllers.hasMouse && input.controllers.Mouse.GetButtonDown(0))
                {
                    Vector3 clickPoint = Raycast(input.controllers.Mouse.screenPosition);
                    NodeItem node = holoMap.group.GetNodeNearPoint(clickPoint, 2f);
                    if (node && !node.locked)
                    {
                        if (node == holoMap.group.selectedNode && (Session.current.save.selectedLevel != Session.current.save.lastCompletedLevel || deathsquadLevel))
                            Continue();
                        else
                            holoMap.group.Select(node, true);
                    }
                }
            }
        }

        // Exponential easing: at 60 fps the factor is 33/60 = 0.55, so mapFade falls from 1 below
        // 0.01 in about 6 frames. Lerp clamps t to 1, so long frames snap, and unscaled time keeps
        // it running when the time scale is changed.
        if (Time.time > changeTime)
        {
            mapFade = Mathf.Lerp(mapFade, 0.0f, Time.unscaledDeltaTime * 33.0f);
        }
        else
        {
            mapFade = Mathf.Lerp(mapFade, 1.0f, Time.unscaledDeltaTime * 33.0f);
        }

        Shader.SetGlobalFloat("_MixValue", mapFade);
    }

    /// <summary>
    /// Also used by the loadout button. It does nothing during an enemy turn or while a player is
    /// leaving a slot.
    /// </summary>
    void Continue()
    {
        if (enemyTurn)
            return;
        if (parent.GetViewByType<UIPlayerSlotManager>().isSomeoneLeaving) return;
        MenuSounds.Play(MenuSounds.Event.Continue);
        parent.Show("LoadoutMenu");
    }

    /// <summary>
    /// Returns the index of the first deathsquad on the given level, or -1 when none is there.
    /// </summary>
    int GetDeathsquadIndex(int levelIndex)
    {
        int index = -1;
        for (int i = 0; i < holoMap.deathsquads.Count; i++)
        {
            if (holoMap.deathsquads[i].levelIndex == levelIndex)
            {
                index = i;
                break;
            }
        }
        return index;
    }


    /// <summary>
    /// Skipped with no save or while generating. Each call builds a new Level, so reselecting a
    /// node rolls a new seed and layout; Random.Range with ints excludes the maximum, so the layout
    /// index stays within 0..Count-1.
    /// </summary>
    void LevelSelectionChanged()
    {
        
        if (Session.current.save == null) return;
        if (MetamapHolo.isGenerating)
            return;
        
        Metamap.LevelNode node = holoMap.selectedLevelNode;

        Session.current.save.locationData.selectedLevel = holoMap.group.selectedIndex;
        ChapterInfo chapter = ChapterDatabase.GetLayoutData(Session.current.save).chapters[node.ring];
        Session.current.currentLevel = new RENDAREN.Level
        {
            seed = Random.Range(int.MinValue, int.MaxValue),
            info = chapter.levels[Random.Range(0, chapter.levels.Count)],
            ring = node.ring,
            levelIndex = node.levelIndex,
            locationID = node.locationID,
            deathsquadIndex = GetDeathsquadIndex(holoMap.group.selectedIndex)
        };

        // The map cursor is hidden when the selection is the last completed level.
        holoMap.cursorButton.gameObject.SetActive(Session.current.save.selectedLevel != Session.current.save.lastCompletedLevel);

        UpdateLevelDescription();
    }

    /// <summary>
    /// Public entry that finishes setup once the map exists. It sets currentLevel the same way as
    /// LevelSelectionChanged, extends changeTime only when it has already passed, and reapplies
    /// deathsquad locks unless an enemy turn is pending, which OnUpdate then handles.
    /// </summary>
    public void OnMapGenerated()
    {
        mapGenerated = true;

        Metamap.LevelNode node = holoMap.selectedLevelNode;

        Session.current.save.locationData.selectedLevel = holoMap.group.selectedIndex;
        ChapterInfo chapter = ChapterDatabase.GetLayoutData(Session.current.save).chapters[node.ring];
        Session.current.currentLevel = new RENDAREN.Level
        {
            seed = Random.Range(int.MinValue, int.MaxValue),
            info = chapter.levels[Random.Range(0, chapter.levels.Count)],
            ring = node.ring,
            levelIndex = node.levelIndex,
            locationID = node.locationID,
            deathsquadIndex = GetDeathsquadIndex(holoMap.group.selectedIndex)
        };

        if (changeTime < Time.time)
        {
            changeTime = Time.time + cityChangeDuration;
        }

        LevelSelectionChanged();

        holoMap.ColorNodes();
        holoMap.UpdatePlayerIcons();

        if (!enemyTurn)
        { 
            OnEnemyTurnEnd();
        }

        holoMap.cursorButton.gameObject.SetActive(Session.current.save.selectedLevel != Session.current.save.lastCompletedLevel);

        UpdateLevelDescription();

        // On the first generation after OnShow the fade window ends at once instead of waiting out
        // the window set above.
        if (skipWorldMapView)
        {
            changeTime = Time.time;
        }
        if (mapView && waitView)
        {
            mapView.SetActive(true);
            waitView.SetActive(false);
        }
        skipWorldMapView = false;
        loadingIndicator.FadeOut();
    }

    /// <summary>
    /// Does nothing without a save or current level. Otherwise it returns all rows to the pool and
    /// rebuilds the type label, the rows and the info text from the level type.
    /// </summary>
    public void UpdateLevelDescription()
    {
        if (Session.current.save == null) return;
        RENDAREN.Level level = Session.current.currentLevel;
        if (level == null)
            return;


        LevelDifficultyInfo difficultyInfo = ChapterDatabase.GetLevelDifficultyInfo(level.levelType);

        string infoString = "";

        foreach(RectTransform item in sideMissionList.items)
        {
            // Rows are pooled before the list is cleared so the rebuild below can reuse them.
            PoolSideMissionItem(item);
        }
        sideMissionList.items.Clear();

        switch (level.levelType)
        {
            case LevelType.Normal:
                levelTypeText.text = level.levelData.objectives.Count > 0 ? "Depot" : "";

                foreach (LevelObjective obj in level.levelData.objectives)
                {
                    switch (obj.type)
                    {
                        case LevelObjectiveType.Fuel:
                            if (!obj.completed)
                            {
                                sideMissionsLabel.text = "Mission";
                                // Base fuel times player count times the modifier for that count.
                                // E.g. base 100, 2 players, modifier 0.8 at index 1 gives 160; the
                                // int cast truncates. The index is the count minus 1, so at least
                                // one active player is needed.
                                int fuelAmount = (int)(difficultyInfo.fuelStationFuelAmount * PlayersManager.GetActivePlayerCount() * 
                                                   ChapterDatabase.Instance.playerAmountDifficultyModifiers[PlayersManager.GetActivePlayerCount() - 1]);

                                RectTransform item = GetSideMissionItem();
                                sideMissionList.Add(item);
                                item.GetComponent<SideMissionListItem>().textElement.text = "Hack Fuel Station";
                                item.GetComponent<SideMissionListItem>().cellTextElement.text = fuelAmount.ToString();
                            }
                            break;
                        case LevelObjectiveType.Depot:
                            ItemInfo itemInfo = PartDatabase.GetItem(obj.item);
                            // A depot row is added only if its item resolves; the section label
                            // takes the text of the last objective that added a row.
                            if (itemInfo != null)
                            {
                                sideMissionsLabel.text = "Side Mission";
                                RectTransform item = GetSideMissionItem();
                                sideMissionList.Add(item);
                                // Parts show their part type and other items show "Weapon"; the
                                // cell column shows the item's fuel consumption.
                                item.GetComponent<SideMissionListItem>().textElement.text = "Steal " + ((itemInfo is PartInfo) ? (itemInfo as PartInfo).type.ToString() : "Weapon") + ": " + itemInfo.displayName;
                                item.GetComponent<SideMissionListItem>().cellTextElement.text = itemInfo.fuelConsumption.ToString();
                            }
                            break;
                    }
                }

                if (infoString.Length > 0)
                    infoString = infoString.Substring(0, infoString.Length - 1);
                break;
            case LevelType.Core:
                levelTypeText.text = "Core";
                break;
            case LevelType.Gate:
                levelTypeText.text = "Gate";
                // Pluralised by count: 1 gives "1 gate generator", 3 gives "3 gate generators".
                infoString = difficultyInfo.gateGeneratorCount + " gate generator" + (difficultyInfo.gateGeneratorCount > 1 ? "s" : "");
                break;
        }

        // The section label shows only when there is at least one row.
        sideMissionsLabel.gameObject.SetActive(sideMissionList.count > 0);

        infoText.text = infoString;
        infoText.gameObject.SetActive(!string.IsNullOrEmpty(infoString));
        sideMissionList.UpdateLayout();
        infoLayout.UpdateLayout();
    }

    void PlaySelectionSound()
    {
        MenuSounds.Play(MenuSounds.Event.ChangeAbility);
    }

    /// <summary>
    /// Maps a screen position into mapBox viewport space using its bottom-left (corner 0) and
    /// top-right (corner 2) corners. E.g. a box from (100,50) to (500,350) maps a click at
    /// (300,200) to (0.5,0.5). That point is cast from the holo camera onto the y = 0 plane and
    /// returned relative to the map's position.
    /// </summary>
    Vector3 Raycast(Vector2 screenPosition)
    {
        Vector3[] mapBoxCorners = new Vector3[4];
        mapBox.GetWorldCorners(mapBoxCorners);

        Vector3 sp1 = RectTransformUtility.WorldToScreenPoint(null, mapBoxCorners[0]);
        Vector3 sp2 = RectTransformUtility.WorldToScreenPoint(null, mapBoxCorners[2]);

        Vector2 size = new Vector2(sp2.x - sp1.x, sp2.y - sp1.y);
        // A null camera is passed when converting the corners to screen points.
        Vector2 p = screenPosition - new Vector2(sp1.x, sp1.y);
        p.x /= size.x;
        p.y /= size.y;

        Ray r = holoMap.cameraTransform.GetComponent<Camera>().ViewportPointToRay(p);
        Plane plane = new Plane(Vector3.up, 0f);
        float distance = 0f;
        if (plane.Raycast(r, out distance))
        {
            return r.GetPoint(distance) - holoMap.transform.position;
        }
        // A miss returns (999,999,999), far outside the map area.
        return Vector3.one * 999f;
    }

    void UpdateCityName()
    {
        // Indexes LocaleManager by the save's locationID and shows the name in upper case.
        cityNameText.text = LocaleManager.Instance.locales[Session.current.save.locationID].name.ToUpper();
    }

    /// <summary>
    /// Takes a row from the pool, or instantiates the template under the template's parent when the
    /// pool is empty, and activates it before returning.
    /// </summary>
    RectTransform GetSideMissionItem()
    {
        RectTransform item = null;
        if (sideMissionItemPool.Count > 0)
        {
            item = sideMissionItemPool.Pop();
        }
        else
        {
            item = Instantiate(sideMissionTemplate);
            item.SetParent(sideMissionTemplate.parent, false);
        }

        item.gameObject.SetActive(true);

        return item;

    }

    /// <summary>
    /// Reparents the row under the template's parent and hides it, ready for GetSideMissionItem.
    /// </summary>
    void PoolSideMissionItem(RectTransform item)
    {
        sideMissionItemPool.Push(item);
        item.SetParent(sideMissionTemplate.parent, false);
        item.gameObject.SetActive(false);
    }

    /// <summary>
    /// Static, so it outlives any one menu instance; set on show and on city change, and read by
    /// the OnInitialize button condition.
    /// </summary>
    public static int preferredCityIndex = 0;
}
