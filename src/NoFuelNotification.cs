/*
 * A confirmation popup that makes the loadout menu non-interactive while it is shown. Continue
 * lets the game start and sets the save's fuel to zero. Cancel stops the start and clears every
 * ready state.
 */
using UnityEngine;

public class NoFuelNotification : MonoBehaviour
{
	public LoadoutMenu loadoutMenu;

	public UIButton continueButton;

	public UIButton cancelButton;

	private void OnEnable()
	{
		continueButton.onClick += OnContinueButtonClick;
		cancelButton.onClick += OnCancelButtonClick;
		loadoutMenu.SetInteractable(false);
	}

	private void OnDisable()
	{
		continueButton.onClick -= OnContinueButtonClick;
		cancelButton.onClick -= OnCancelButtonClick;
		loadoutMenu.SetInteractable(true);
	}

	private void OnContinueButtonClick(UIButton button)
	{
		loadoutMenu.startGame = true;
		// Deactivating runs OnDisable at once, which unhooks both buttons and makes the loadout
		// menu interactive again before the fuel is changed.
		base.gameObject.SetActive(false);
		Session.current.save.fuel = 0f;
	}

	private void OnCancelButtonClick(UIButton button)
	{
		loadoutMenu.startGame = false;
		base.gameObject.SetActive(false);
		loadoutMenu.CancelAllReadyStates();
	}
}
