using UnityEngine;

/// <summary>
/// Results after a level, with one PlayerResultView child per player slot. Each view calls
/// ReadyStateChanged when its ready button toggles; once every active player is ready the screen
/// goes on to nextView.
/// </summary>
public class ResultScreen : MenuView
{
	public string nextView = "LevelMenu";

	protected override void OnInitialize()
	{
		// Each PlayerResultView child, in order, shows the player slot of its index.
		int index = 0;
		foreach (MenuView child in children) {
			if (child is PlayerResultView)
				child.slot = Singleton<PlayersManager>.Instance.playerSlots[index++];
		}
	}

	public void ReadyStateChanged()
	{
		foreach (MenuView child in children) {
			PlayerResultView view = child as PlayerResultView;
			if (view != null && view.slot != null && view.slot.isActive && !view.ready) {
				return;
			}
		}
		MenuSounds.Play(MenuSounds.Event.ResultAllReady);
		parent.Show(nextView);
	}
}
