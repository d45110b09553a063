/*
 * Title view that waits for startup before accepting players. OnShow sets loading and chains state
 * wait, late initialize and splash fade, only clearing loading in the last callback, when music
 * starts and the view fades in. OnUpdate then swaps the start prompt between keyboard and gamepad
 * versions based on the last used device. When a controller joins, it claims the next free player
 * slot and opens MainMenu, or SaveWarning when the first slot's profile cannot save.
 */
using UnityEngine;

using Rewired;

public class TitleScreen : MenuView
{
	bool loading = false;

	public UIFade uiFade;
	public Demo demoPrefab;

	public GameObject startButtonKeyboard;
	public GameObject startButtonGamepad;

	protected override void OnInitialize()
	{
		// Starts transparent when a splash screen is still up, since the splash covers the
		// transition, otherwise fully opaque.
		uiFade.SetValue(null != SplashScreen.instance ? 0 : 1);

		Time.timeScale = 1f;
	}

	Vector3 lastMousePos;

	protected override void OnShow()
	{
		Debug.Log("TitleScreen::OnShow");

		parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(false);

		CancelFade();

		ControllerManager.instance.FixAssignedJoystickIds();

		TitleStateManager.SetState(TitleState.SplashScreen);

		loading = true;

		TitleStateManager.WaitForState(() =>
		{
			Debug.Log("TitleScreen::WaitForState completed");
			Singleton<Core>.Instance.CallOnLateInitialize(() =>
			{
				Debug.Log("TitleScreen::CallOnLateInitialize completed");
				SplashScreen.FadeOut(() =>
				{
					Debug.Log("TitleScreen::FadeOut completed");
					Singleton<MusicPlayer>.Instance.enabled = true;
					loading = false;
					uiFade.FadeIn();
				});
			});

			bool wasSuspended = TitleStateManager.wasSuspended;
		});

		if (startButtonGamepad)
			startButtonGamepad.SetActive(true);

		if (startButtonKeyboard)
			startButtonKeyboard.SetActive(false);

		// Stored so mouse movement can be measured from the next frame.
		lastMousePos = Input.mousePosition;
	}
	
	float lastElementChangedTime = 0f;

	protected override void OnUpdate()
	{
		Core.returningToSplashScreen = false;
		
		if (loading) return;

		if (startButtonKeyboard && startButtonGamepad)
		{
			// Keyboard input or a mouse move of more than about 1.4 pixels (squared distance above
			// 2) switches to the keyboard prompt.
			if (!startButtonKeyboard.activeSelf &&
				(ReInput.controllers.Keyboard.GetAnyButtonChanged() ||
				(Input.mousePosition - lastMousePos).sqrMagnitude > 2f))
			{
				startButtonGamepad.SetActive(false);
				startButtonKeyboard.SetActive(true);
			}

			var lastController = ReInput.players.GetSystemPlayer().controllers.GetLastActiveController();

			// Acts only when the last active controller changed after the previous check, then
			// records the current time so each change is handled once.
			if (null != lastController && lastController.GetLastTimeAnyElementChanged() > lastElementChangedTime)
			{
				lastElementChangedTime = ReInput.time.unscaledTime;

				bool keyboard = lastController.type == ControllerType.Keyboard || lastController.type == ControllerType.Mouse;
				
				startButtonGamepad.SetActive(!keyboard);
				startButtonKeyboard.SetActive(keyboard);
			}
		}
		lastMousePos = Input.mousePosition;

		Controller controller = ControllerManager.DetectInitialJoin();

		if (null != controller)
		{
			var slot = PlayersManager.GetNextFreeSlot();

			// With every slot taken, the join is ignored.
			if (null == slot)
			{
				Debug.Log("Max player limit already reached!");
				return;
			}

			MenuSounds.Play(MenuSounds.Event.TitleScreenJoin);
	
			parent.Show("Loading");

			PlayersManager.SetControllerAndProfile(slot, controller, () =>
			{
				if (PlayersManager.GetSlot(0).profile.canSave)
					parent.Show("MainMenu");
				else parent.Show("SaveWarning");
			});
		}
	}
}
