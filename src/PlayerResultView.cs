/*
 * Post-match result panel for one player slot. SetToIndex places it in a screen quadrant and
 * colors it, OnShow fills in the name, level and experience, and the ready button toggles the
 * ready flag. Each ready change, whether from a click or from the controller disconnecting, is
 * reported to the parent ResultScreen. Inactive slots skip both the click setup and the display.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerResultView : MenuView {
	public Text nameText;
	public Text levelText;
	public Image expImageFill;
	public Image playerColorImage;
	public UIButton readyButton;
	public bool ready;

	public void SetToIndex(int index) {
		Menu.SetViewToIndex(rectTransform, index);

		switch (index) {
			// Only the right-hand indices 1 and 3 change the alignment, to right-aligned; 0 and 2
			// keep the prefab alignment.
			case 1: nameText.alignment = TextAnchor.MiddleRight; break;
			case 3: nameText.alignment = TextAnchor.MiddleRight; break;
		}

		Menu.SetElementToIndex(playerColorImage.rectTransform, index);
		Menu.SetElementToIndex(nameText.rectTransform, index);
		Menu.SetElementToIndex(expImageFill.rectTransform.parent as RectTransform, index);
		Menu.SetElementToIndex(readyButton.rectTransform, index);

		playerColorImage.color = Core.Instance.playerColors[index].mainColor;
	}

	#region View
	protected override void OnInitialize() {
		// An inactive slot never gets a click handler, so its ready button does nothing when
		// clicked.
		if (!slot.isActive)
			return;

		readyButton.onClick += b => {
			// The sound is chosen from the state before the toggle: becoming ready plays Ready.
			MenuSounds.Play(ready ? MenuSounds.Event.NotReady : MenuSounds.Event.Ready);
			ready = !ready;
			if(ready)
				readyButton.Select(UIButton.SelectedWith.Action);
			else
				readyButton.Deselect();
			GetParent<ResultScreen>().ReadyStateChanged();
		};
	}

	protected override void OnShow() {
		if (!slot.isActive)
			return;

		nameText.text = slot.name;
		// Concatenating with an empty string turns the numeric level into text.
		levelText.text = "" + slot.info.level;
		expImageFill.fillAmount = slot.info.expState;

		// Deselect the ready button between alerts
		readyButton.Deselect();
	}

	protected override void OnUpdate() {
		// Automatically set to ready when the controller is disconnected
		if (slot.isActive && !slot.isControllerActive && !DisconnectPopup.isOpen && !ready) {
			ready = true;
			if (ready)
				readyButton.Select(UIButton.SelectedWith.Action);
			else
				readyButton.Deselect();
			// This runs once per disconnect, because ready is now true and the condition above
			// fails on later frames.
			GetParent<ResultScreen>().ReadyStateChanged();
		}
    }
    #endregion
}
