/*
 * A menu popup shown when saving is not available. Continue goes to the main menu. Sign-in assigns
 * the chosen user to slot 0 and goes to the main menu if that profile can save, or shows this
 * warning again if it cannot.
 */
using UnityEngine;

public class SaveWarningPopup : MenuView
{
	public UIButton continueButton;

	public UIButton signInButton;

	protected override void OnInitialize()
	{
		continueButton.onClick += delegate
		{
			MenuSounds.Play(MenuSounds.Event.Continue);
			parent.Show("MainMenu", false);
		};
		signInButton.onClick += delegate
		{
			MenuSounds.Play(MenuSounds.Event.SwitchUser);
			PlayersManager.SignIn(input, delegate(int userId, bool canceled)
			{
				PlayersManager.SetUser(PlayersManager.GetSlot(0), userId);
				if (PlayersManager.GetSlot(0).profile.canSave)
				{
					parent.Show("MainMenu", false);
				}
				else
				{
					parent.Show("SaveWarning", false);
				}
			});
		};
	}

	protected override void OnShow()
	{
		parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(false, false, false);
	}

	protected override void OnUpdate()
	{
	}
}
