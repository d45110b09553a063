/*
 * Builds and runs a save-selection screen. The list starts with a new-game bar, followed by one
 * bar per existing save, and is rebuilt from scratch on every show. The saveButtons list mirrors
 * the list layout index for index, so a selected button's position is also the row index used to
 * fetch the SaveItem or NewGameItem behind it. The new-game bar holds a row of difficulty buttons
 * plus a friendly-fire toggle; picking a difficulty creates a save and routes to the tutorial, the
 * story screen or the level menu. Choosing a save starts a load through a callback, and deleting
 * one goes through a confirmation prompt that suspends up/down navigation until answered.
 */
using System.Collections.Generic;
using MapGenerator;
using MapGenerator.Locales;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using RewiredConsts;

public class LoadGameMenu : MenuView
{
    /// <summary>
    /// Cloned once per save row; the original is kept inactive so it never shows in the list.
    /// </summary>
    public RectTransform template;
    public RectTransform newGameTemplate;
    public ListLayout listLayout;
    public ContentScroll scroll;
    public GameObject deletePrompt;

    public UIButton backButton;
    public UIButton deleteYesButton;
    public UIButton deleteNoButton;
    public UIScroll scrollInput;

    /// <summary>
    /// Rebuilt in OnShow in list order: index 0 is the new-game bar and index n is the nth save,
    /// matching listLayout.
    /// </summary>
    private List<UIButton> saveButtons = new List<UIButton>();
    public List<UIButton> difficultyButtons;
    private UIButton friendlyFireToggle;

    /// <summary>
    /// Scales raw scroll input before ScrollContent turns it into a fraction of the scrollable
    /// height.
    /// </summary>
    public float scrollSpeedMultiplier = 1f;

    /// <summary>
    /// Last difficulty index picked, kept across shows so OnShow can reselect it; starts at the
    /// second difficulty.
    /// </summary>
    private int selectedDifficulty_ = 1;

    /// <summary>
    /// Index of the first selected row, or -1 when none is selected; 0 means the new-game bar.
    /// </summary>
    private int selectedItem
    {
        get
        {
            for (int i = 0; i < saveButtons.Count; i++)
            {
                if (saveButtons[i].isSelected)
                    return i;
            }

            return -1;
        }
    }

    /// <summary>
    /// The same scan over the difficulty buttons, giving -1 when none is selected.
    /// </summary>
    private int selectedDifficulty
    {
        get
        {
            for (int i = 0; i < difficultyButtons.Count; i++)
            {
                if (difficultyButtons[i].isSelected)
                    return i;
            }

            return -1;
        }
    }

    public UIFade uiFade;

    protected override void OnInitialize()
    {
        // Hide templates
        template.gameObject.SetActive(false);
        newGameTemplate.gameObject.SetActive(false);

        scrollInput.onScroll += ScrollContent;

        // Back
        backButton.onClick += delegate
        {
            MenuSounds.Play(MenuSounds.Event.Back);

            parent.Show("MainMenu");
        };
        // Deletes the file behind the currently selected row; OnDeleteResult then hides the prompt
        // and calls Show, which rebuilds the list from SavesManager.
        deleteYesButton.onClick += delegate
        {
            MenuSounds.Play(MenuSounds.Event.DeleteSave);
            SavesManager.DeleteSave(listLayout.Get<SaveItem>(selectedItem).file, OnDeleteResult);

            Hide();

            isInteractable = true;
        };
        // Dismissing the prompt only closes it and restores interaction; the selection stays on
        // the same save.
        deleteNoButton.onClick += delegate
        {
            MenuSounds.Play(MenuSounds.Event.CancelPrompt);
            deletePrompt.SetActive(false);
            isInteractable = true;
        };
    }

    protected override void OnShow()
    {
        parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(true, true, false);

        TitleStateManager.SetState(TitleState.GameSelect);

        // Clear list and buttons and freeform list
        listLayout.Clear();
        saveButtons.Clear();

        // Instantiate templates ---

        // New game

        NewGameItem newGameItem;
        RectTransform newGameBar = Instantiate(newGameTemplate);
        newGameBar.gameObject.SetActive(true);
        listLayout.Add(newGameBar, false);

        UIButton button = newGameBar.GetComponent<UIButton>();
        button.onSelect += OnSaveSelect;
        saveButtons.Add(button);

        newGameItem = newGameBar.GetComponent<NewGameItem>();

        // The difficulty template stays hidden; only the clones made below are shown.
        newGameItem.difficultyButtonTemplate.gameObject.SetActive(false);

        friendlyFireToggle = newGameItem.friendlyFireToggle;

        // Emptied before refilling so that only buttons belonging to the freshly created new-game
        // bar remain.
        difficultyButtons.Clear();

        // One button per configured game difficulty, in database order, so a button's index equals
        // the difficulty index later passed to CreateNewSave.
        for (int i = 0; i < Singleton<Core>.Instance.chapterDatabase.gameDifficulties.Count; i++)
        {
            button = Instantiate(newGameItem.difficultyButtonTemplate);
            button.gameObject.SetActive(true);
            button.id = ChapterDatabase.Instance.gameDifficulties[i].name;
            button.textElement.text = ChapterDatabase.Instance.gameDifficulties[i].name;
            button.tooltip = ChapterDatabase.Instance.gameDifficulties[i].description;
            button.onClick += OnDifficultyButtonClick;
            button.onSelect += OnDifficultyButtonSelect;

            difficultyButtons.Add(button);
            newGameItem.difficultyList.Add(button.transform, false);
        }
			

        // With no free slots left, the friendly-fire toggle and difficulty row are hidden and the
        // save-limit message is shown instead; the difficulty buttons are still created and added.
        if (SavesManager.saveSlotsLeft > 0)
        {
            friendlyFireToggle.onSelect += OnFriendlyFireToggleSelect;
            friendlyFireToggle.onClick += delegate (UIButton toggle)
            {
                // Each click flips the global setting and relabels the toggle to match.
                Settings.current.friendlyFireEnabled = !Settings.current.friendlyFireEnabled;
                toggle.textElement.text = Settings.current.friendlyFireEnabled ? "ON" : "OFF";
            };
        }
        else
        {
            newGameItem.friendlyFireToggle.gameObject.SetActive(false);
            newGameItem.difficultyList.gameObject.SetActive(false);
            newGameItem.saveLimitText.gameObject.SetActive(true);
        }

        // Save list
        for (int i = 0; i < SavesManager.saveCount; i++)
        {
            RectTransform bar = Instantiate(template);
            bar.gameObject.SetActive(true);
            SaveItem save = bar.GetComponent<SaveItem>();

            // Update info
            save.nameText.text = LocaleManager.Instance.locales[SavesManager.saveInfos[i].locationID].name.ToUpper(); 
            save.file = SavesManager.saveInfos[i].file;
            save.difficultyText.text = Singleton<Core>.Instance.chapterDatabase.gameDifficulties[SavesManager.saveInfos[i].difficulty].name;
            save.dateTime = SavesManager.saveInfos[i].lastSaved;
            // Shows the last-saved time as year-month-day with a 24-hour clock including seconds.
            save.timeText.text = save.dateTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Level numbers
            for (int l = 0; l < 4; l++)
            {
                // A value of -1 marks an unused entry and shows as an empty label; each save fills
                // exactly four level labels.
                int level = SavesManager.saveInfos[i].levels[l];
                save.levelText[l].text = level > -1 ? level.ToString() : "";
            }

            listLayout.Add(bar, false);

            // Grid nav
            button = bar.GetComponent<UIButton>();
            // A first click selects the bar and a second click on the already selected bar loads
            // it (see OnSaveClick).
            button.onClick += OnSaveClick;
            button.onSelect += OnSaveSelect;
            saveButtons.Add(button);

            // Delete button
            save.deleteButton.onClick += OnDeleteButtonClick;
        }

        deletePrompt.SetActive(false);

        isInteractable = true;

        // The new-game bar is always selected first; its OnSaveSelect call makes the difficulty
        // row interactable.
        saveButtons[0].Select();

        // Restores the difficulty chosen on a previous visit.
        difficultyButtons[selectedDifficulty_].Select();
    }

    protected override void OnHide()
    {
    }

    protected override void OnUpdate()
    {
        // While the delete prompt is open, up/down navigation is suspended so the selection, and
        // with it the save to delete, cannot change.
        if (!deletePrompt.activeInHierarchy)
        {
            // Move to upper item
            if (input.GetButtonDown(Action.UI_Previous))
            {
                // Starting at 1 means the top row has nowhere to go, so the selection does not
                // wrap.
                for (int i = 1; i < saveButtons.Count; i++)
                {
                    if (saveButtons[i].isSelected)
                    {
                        saveButtons[i - 1].Select(UIButton.SelectedWith.Action);
                        break;
                    }
                }
            }
            // Move to lower item
            else if (input.GetButtonDown(Action.UI_Next))
            {
                // Stopping one short of the end keeps the last row from wrapping to the top.
                for (int i = 0; i < saveButtons.Count - 1; i++)
                {
                    if (saveButtons[i].isSelected)
                    {
                        saveButtons[i + 1].Select(UIButton.SelectedWith.Action);
                        break;
                    }
                }
            }
        }

        // New game difficulty
        if (selectedItem == 0)
        {
            // Left/right only navigate inside the new-game bar, where the friendly-fire toggle
            // acts as one more step to the right of the last difficulty.
            if (input.GetButtonDown(Action.UI_Left))
            {
                // Left from the toggle returns to the last difficulty.
                if (friendlyFireToggle.isSelected)
                {
                    difficultyButtons[difficultyButtons.Count - 1].Select(UIButton.SelectedWith.Action);
                    return;
                }

                // From the first difficulty, left finds no earlier button and does nothing.
                for (int i = 1; i < difficultyButtons.Count; i++)
                {
                    if (difficultyButtons[i].isSelected)
                    {
                        difficultyButtons[i - 1].Select(UIButton.SelectedWith.Action);
                        return;
                    }
                }
            }
            else if (input.GetButtonDown(Action.UI_Right))
            {
                for (int i = 0; i < difficultyButtons.Count; i++)
                {
                    if (difficultyButtons[i].isSelected)
                    {
                        // Right from the last difficulty deselects it explicitly before moving on,
                        // because the toggle is not part of difficultyButtons.
                        if (i == difficultyButtons.Count - 1)
                        {
                            difficultyButtons[i].Deselect();
                            friendlyFireToggle.Select(UIButton.SelectedWith.Action);
                            return;
                        }

                        difficultyButtons[i + 1].Select(UIButton.SelectedWith.Action);

                        return;
                    }
                }
            }
        }
    }

    private void ScrollContent(float scrollValue)
    {
        // Converts the scroll delta into a fraction of the scrollable distance (content height
        // minus viewport height) and clamps to 0..1; e.g. content 1000, viewport 400, delta 60 and
        // multiplier 1 lower the value by 60/600 = 0.1.
        scroll.value = Mathf.Clamp01(
            scroll.value - (scrollValue * scrollSpeedMultiplier) /
            (scroll.content.GetComponent<RectTransform>().rect.height - scroll.GetComponent<RectTransform>().rect.height)
        );
    }

    #region Result callbacks

    /// <summary>
    /// Runs regardless of the outcome; Show rebuilds the list from SavesManager.
    /// </summary>
    private void OnDeleteResult(bool success)
    {
		deletePrompt.SetActive(false);
		Show();
    }

    /// <summary>
    /// A null save sends the player back to the title screen; otherwise it becomes the session save
    /// and the level menu opens.
    /// </summary>
    private void OnLoadSaveResult(SaveData save)
    {
        if (save != null)
        {
            Session.current.save = save;
            parent.Show("LevelMenu");
        }
        else
        {
            parent.Show("TitleScreen");
        }
    }

    #endregion

    #region List & Button Callbacks

    private void OnContinueButtonClick(UIButton button)
    {
        // On the new-game bar with no slots left, the save-limit text flashes: it jumps instantly
        // to flashColor, then fades back to its own color over half a second.
        if (selectedItem == 0)
        {
            if (SavesManager.saveSlotsLeft <= 0)
            {
                NewGameItem item = listLayout.Get<NewGameItem>(selectedItem);
                item.saveLimitText.CrossFadeColor(item.flashColor, 0, true, false);
                item.saveLimitText.CrossFadeColor(item.saveLimitText.color, 0.5f, true, false);
            }
        }
        else
        {
            // The loading view is shown right away; OnLoadSaveResult later picks the next view.
            MenuSounds.Play(MenuSounds.Event.LoadGameContinue);
            SavesManager.LoadGame(listLayout.Get<SaveItem>(selectedItem).file, OnLoadSaveResult);
            parent.Show("Loading");
        }
    }

    private void OnSaveClick(UIButton button)
    {
        // A click on an unselected bar only selects it; a click on the selected bar continues into
        // it.
        if (button.isSelected)
            OnContinueButtonClick(button);
        else
            button.Select(UIButton.SelectedWith.Action);
    }

    private void OnSaveSelect(UIButton button)
    {
        // Updates every row for the new selection: save rows show their buttons only when
        // selected, and the new-game row enables its controls only when it is the selected row.
        for (int i = 0; i < listLayout.items.Count; i++)
        {
            if (i > 0)
            {
                SaveItem item = listLayout.Get<SaveItem>(i);
                // Controller mode means a console or at least one joystick; it shows the delete
                // and continue buttons, while mouse mode shows only the second delete button.
                bool isControllerMode = CoreUtil.isConsole || input.controllers.joystickCount > 0;
                item.deleteButton2.gameObject.SetActive(i == selectedItem && !isControllerMode);
                item.deleteButton.gameObject.SetActive(i == selectedItem && isControllerMode);
                item.continueButton.gameObject.SetActive(i == selectedItem && isControllerMode);
            }
            else
            {
                for (int j = 0; j < difficultyButtons.Count; j++)
                {
                    difficultyButtons[j].interactable = (i == selectedItem);
                    difficultyButtons[j].UpdateState();
                }

                friendlyFireToggle.interactable = (i == selectedItem);
                friendlyFireToggle.UpdateState();
            }
        }

        // Scroll
        if (button.selectedWith == UIButton.SelectedWith.Action)
        {
            // Only a selection made with an Action, as the navigation in OnUpdate does, scrolls
            // the row into view and plays the sound; the local name shadows the property, hence
            // this.selectedItem.
            RectTransform selectedItem = listLayout[this.selectedItem];
            scroll.ScrollToView(selectedItem.localPosition, selectedItem.rect.size);
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
        }
    }

    private void OnDeleteButtonClick(UIButton button)
    {
        // The new-game bar (0) and no selection (-1) cannot open the prompt.
        if (selectedItem > 0)
        {
			MenuSounds.Play(MenuSounds.Event.OpenPrompt);
            deletePrompt.SetActive(true);
            // Blocks this view while the prompt is up; both prompt buttons restore it.
            isInteractable = false;
        }
    }

    private void OnDifficultyButtonClick(UIButton button)
    {
        MenuSounds.Play(MenuSounds.Event.NewGameContinue);
        // The new save takes the scanned difficulty index and the current friendly-fire setting;
        // it is written right away only once the tutorial map has been played.
        Session.current.save = SavesManager.CreateNewSave(selectedDifficulty, Settings.current.friendlyFireEnabled);
        if (Settings.current.tutorialMapPlayed) 
			Session.current.Save();

        MetamapLayoutData layoutData = ChapterDatabase.GetLayoutData(Session.current.save);

        // Players who have not played the tutorial go straight into a tutorial level on the first
        // chapter, with a random seed and a random level from that chapter.
        if (Settings.current.tutorialMapPlayed == false)
        {
            ChapterInfo chapterInfo = layoutData.chapters[0];
            Session.current.currentLevel = new RENDAREN.Level()
            {
                seed = Random.Range(int.MinValue, int.MaxValue),
                info = chapterInfo.levels[Random.Range(0, chapterInfo.levels.Count)],
                ring = 0,
                levelIndex = 0,
                locationID = 0,
                deathsquadIndex = -1,
                isTutorial = true
            };

            // The level's difficulty info and the scene switch wait until the fade completes; the
            // loading scene is told to load "game".
            uiFade.FadeIn(delegate
            {
				RENDAREN.Level lvl = Session.current.currentLevel;
				lvl.difficultyInfo = ChapterDatabase.GetLevelDifficultyInfo(lvl.levelType);
				
				TitleStateManager.SetState(TitleState.InGame);
                LoadingScreen.sceneToLoad = "game";
                SceneManager.LoadScene("loading");
            });
        }
		// Show story screen
		else if (Settings.current.enableStoryScreen && !string.IsNullOrEmpty(layoutData.chapters[layoutData.layers[0].ring].description))
		{
			// Used only when the story screen is enabled and the description of the chapter at the
			// first layer's ring is non-empty.
			StoryScreen.storyText = layoutData.chapters[layoutData.layers[0].ring].description;
			parent.Show("StoryScreen");
		}
		else {
			parent.Show("LevelMenu");
		}
    }

    private void OnDifficultyButtonSelect(UIButton button)
    {
        // Stores the index the scan finds so OnShow can reselect it next time.
        selectedDifficulty_ = selectedDifficulty;

        // Only one control in the row appears selected at a time, so selecting a difficulty drops
        // the toggle's selection.
        if (friendlyFireToggle)
            friendlyFireToggle.Deselect();

        if (button.selectedWith == UIButton.SelectedWith.Action)
        {
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
        }
    }

    private void OnFriendlyFireToggleSelect(UIButton button)
    {
        // The mirror case: selecting the toggle clears every difficulty selection.
        for (int i = 0; i < difficultyButtons.Count; i++)
        {
            difficultyButtons[i].Deselect();
        }

        if (button.selectedWith == UIButton.SelectedWith.Action)
        {
            MenuSounds.Play(MenuSounds.Event.SelectionChanged);
        }
    }

    #endregion
}
