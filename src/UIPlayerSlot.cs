using UnityEngine;
using UnityEngine.UI;

using Rewired;

/// <summary>
/// Per-player slot panel. It shows a join panel for empty slots and a name panel for filled ones,
/// plus leave, main menu, sign-in and switch-user buttons chosen by the slot's state, the manager's
/// allowLeaving and the platform. Leaving from the main slot returns everyone to MainMenu; from
/// other slots it first asks for confirmation. On Xbox One the sign-in buttons reassign the slot's
/// user.
/// </summary>
public class UIPlayerSlot : MenuView
{
	public UIPlayerSlotManager manager;
	public GameObject joinPanel;
	public GameObject namePanel;
	public GameObject leavePrompt;
	public GameObject leaveButton;
	public GameObject mainMenuButton;
	public GameObject signInButton;
	public GameObject switchUserButton;
	public UIButton confirmLeaveButton;
	public UIButton cancelLeaveButton;
	public Text nameText;

	protected override void OnInitialize()
	{
		// Leave and main menu share a handler, which checks whether the slot is the main one;
		// sign-in and switch user also share one.
		leaveButton.GetComponentInChildren<UIButton>().onClick += OnLeaveButtonClick;
		mainMenuButton.GetComponentInChildren<UIButton>().onClick += OnLeaveButtonClick;
		signInButton.GetComponentInChildren<UIButton>().onClick += OnSignInButtonClick;
		switchUserButton.GetComponentInChildren<UIButton>().onClick += OnSignInButtonClick;
		confirmLeaveButton.onClick += OnConfirmLeaveClick;
		cancelLeaveButton.onClick += OnCancelLeaveClick;
	}

	protected override void OnUpdate()
	{
	}

	public void SetToIndex(int index)
	{
		// Positions the view and each of its elements for this slot index.
		Menu.SetViewToIndex(rectTransform, index);
		Menu.SetElementToIndex(joinPanel.transform.parent as RectTransform, index);
		Menu.SetElementToIndex(leavePrompt.transform as RectTransform, index);
		Menu.SetElementToIndex(leaveButton.transform as RectTransform, index);
		Menu.SetElementToIndex(mainMenuButton.transform as RectTransform, index);
		Menu.SetElementToIndex(signInButton.transform as RectTransform, index);
		Menu.SetElementToIndex(switchUserButton.transform as RectTransform, index);
	}

	public void UpdateSlot()
	{
		leavePrompt.SetActive(false);
		joinPanel.SetActive(!slot.isActive);
		namePanel.SetActive(slot.isActive);
		// The main slot gets the main menu button and other slots get the leave button, both only
		// when leaving is allowed.
		leaveButton.SetActive(slot.isActive && manager.allowLeaving && !slot.isMain);
		mainMenuButton.SetActive(slot.isActive && manager.allowLeaving && slot.isMain);
		// Sign-in appears on Xbox One when the slot has no user (id -1). Switch user appears
		// otherwise, so these two never show together for an active slot.
		signInButton.SetActive(CoreUtil.platform == RuntimePlatform.XboxOne && slot.isActive && XboxExt.GetUserId(slot) == -1);
		switchUserButton.SetActive(CoreUtil.platform == RuntimePlatform.XboxOne && slot.isActive && !signInButton.activeSelf);
		nameText.text = slot.name;
	}

	void OnLeaveButtonClick(UIButton button)
	{
		if (slot.isMain)
		{
			// left button on main slot
			if (root.GetViewByType<LevelMenu>().isVisible)
				Session.current.Save(); // save in session

			MenuSounds.Play(MenuSounds.Event.Back);

			PlayersManager.ClearOtherPlayers();

			root.Show("MainMenu");
		}
		else
		{
			MenuSounds.Play(MenuSounds.Event.OpenPrompt);

			// Opening the prompt hides the other buttons so only confirm and cancel remain.
			leavePrompt.SetActive(true);
			leaveButton.SetActive(false);
			mainMenuButton.SetActive(false);
			signInButton.SetActive(false);
			switchUserButton.SetActive(false);
		}
	}

	void OnSignInButtonClick(UIButton button)
	{
		MenuSounds.Play(MenuSounds.Event.SwitchUser);

		PlayersManager.SignIn(input, (userId, canceled) =>
		{
			// Does nothing when sign-in returns no user or the same user.
			if (userId != -1 && userId != XboxExt.GetUserId(slot))
			{
				if (slot.isMain)
				{
					string currentMenu = "MainMenu";

					// For the main slot, Loading is shown until the save list for the new user is
					// ready, then MainMenu.
					manager.parent.Show("Loading");

					PlayersManager.SetUser(slot, userId);

					SavesManager.WaitForSaveList((success) =>
					{
						manager.parent.Show(currentMenu);
					});
				}
				else PlayersManager.SetUser(slot, userId);
			}
		});
	}

	void OnCancelLeaveClick(UIButton button)
	{
		MenuSounds.Play(MenuSounds.Event.CancelPrompt);

		leavePrompt.SetActive(false);
		// Restores the same button rules as UpdateSlot after closing the prompt.
		leaveButton.SetActive(slot.isActive && manager.allowLeaving && !slot.isMain);
		mainMenuButton.SetActive(slot.isActive && manager.allowLeaving && slot.isMain);
		signInButton.SetActive(CoreUtil.platform == RuntimePlatform.XboxOne && slot.isActive && XboxExt.GetUserId(slot) == -1);
		switchUserButton.SetActive(CoreUtil.platform == RuntimePlatform.XboxOne && slot.isActive && !signInButton.activeSelf);
	}

	void OnConfirmLeaveClick(UIButton button)
	{
		MenuSounds.Play(MenuSounds.Event.PlayerLeaves);

		leavePrompt.SetActive(false);
		PlayersManager.ClearSlot(slot.index);
		// Skips one input frame, so the confirming press is not read again elsewhere after the
		// slot is cleared.
		Core.skipInputFrame = true;
	}
}
