/*
 * Builds the title menu at start-up by cloning a hidden button template for each entry, then
 * routes clicks by button id to the matching view. Up and down input steps the selection, and only
 * script-made selections play a sound. Showing the menu clears every player slot's info, fixes
 * joystick assignments, refreshes the slot overlay and sets the title state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Title menu; Campaign, Versus, Settings and Quit are added to the list, though Credits is still
/// handled on click.
/// </summary>
public class MainMenu : MenuView {
	private const string CONTINUE = "CONTINUE";
	private const string CAMPAIGN = "CAMPAIGN";
	private const string VERSUS = "VERSUS";
	private const string SETTINGS = "SETTINGS";
	private const string CREDITS = "CREDITS";
	private const string QUIT = "QUIT";

	public ListLayout menuList;
	public UIButton itemTemplate;

	protected override void OnInitialize() {
		itemTemplate.gameObject.SetActive(false);

		AddListItem(CAMPAIGN);
		AddListItem(VERSUS);
		AddListItem(SETTINGS);
		AddListItem(QUIT);

		// Items are added in call order, so index 0 is CAMPAIGN and gets the first selection.
		menuList.Get<UIButton>(0).Select();
	}

	protected override void OnShow() {
		CCursor.SetCursor(CCursor.Type.Cursor, true);
		foreach(var slot in Singleton<PlayersManager>.Instance.playerSlots) {
			slot.info.Clear();
		}
		ControllerManager.instance.FixAssignedJoystickIds();
		parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(true, true);
		TitleStateManager.SetState(TitleState.MainMenu);
	}

	private void AddListItem(string name) {
		UIButton button = Instantiate<UIButton>(itemTemplate);
		button.gameObject.SetActive(true);
		button.textElement.text = name;
		menuList.Add(button.transform, false);
		// The id is the label text, so OnButtonClick's switch matches the same constants.
		button.id = name;
		button.onClick += OnButtonClick;
		button.onSelect += OnButtonSelect;
	}

	protected override void OnUpdate() {
		if(input.GetButtonDown(RewiredInputActions.MENU_TOP)) {
			UIButton.SelectPrev(menuList.items);
		} else if(input.GetButtonDown(RewiredInputActions.MENU_BOTTOM)) {
			UIButton.SelectNext(menuList.items);
		}

		ControllerManager.DetectControllerSwitch(input);
	}

	private void OnButtonClick(UIButton button) {
		switch(button.id) {
		case CAMPAIGN:
			MenuSounds.Play(MenuSounds.Event.Continue);
			parent.Show("Loading");
			// Loading shows first; when saving is possible LoadGame opens only from the save-list
			// callback, otherwise straight away.
			if(PlayersManager.canSave) {
				SavesManager.WaitForSaveList(OnLoadSaveInfoListResult);
			} else {
				parent.Show("LoadGame");
			}
			break;
		case VERSUS:
			MenuSounds.Play(MenuSounds.Event.Continue);
			parent.Show("CompetitiveSetup");
			break;
		case SETTINGS:
			MenuSounds.Play(MenuSounds.Event.Continue);
			parent.Show("Settings");
			break;
		case CREDITS:
			MenuSounds.Play(MenuSounds.Event.Continue);
			parent.Show("Credits");
			break;
		case QUIT:
			Core.Quit();
			break;
		}
	}

	private void OnButtonSelect(UIButton button) {
		// Plays the sound only for selections whose selectedWith is Script.
		if(button.selectedWith != UIButton.SelectedWith.Script)
			return;
		MenuSounds.Play(MenuSounds.Event.SelectionChanged);
	}

	private void OnLoadSaveInfoListResult(bool success) {
		parent.Show("LoadGame");
	}
}
