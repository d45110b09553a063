/*
 * Shows the story text with a typing printer and moves on to LevelMenu when the continue button is
 * clicked or accept is held for holdTime seconds. Holding fills continueFillImage in proportion,
 * so half of holdTime gives a fill of 0.5.
 */
using UnityEngine;

public class StoryScreen : MenuView
{
	public static string storyText;
	public TextPrinter printer;

	/// <summary>
	/// A value of 0 or less turns off hold-to-continue, leaving only the button.
	/// </summary>
	public float holdTime = 1f;

	public UnityEngine.UI.Image continueFillImage;
	public UIButton continueButton;

	protected override void OnInitialize()
	{
		continueButton.onClick += OnContinueClick;
	}

	protected override void OnShow()
	{
		parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(false);

		if (null != continueFillImage)
			continueFillImage.fillAmount = 0f;

		printer.SetText(storyText);
		printer.Play();

		TitleStateManager.SetState(TitleState.GameMenu);
	}

	protected override void OnUpdate()
	{
		if (holdTime > 0f)
		{
			float pressedTime = (float)input.GetButtonTimePressed(GlobalButtons.UI_ACCEPT);

			if (pressedTime >= holdTime)
				Continue();

			if (null != continueFillImage)
				continueFillImage.fillAmount = pressedTime / holdTime;
		}
	}

	void OnContinueClick(UIButton button)
	{
		MenuSounds.Play(MenuSounds.Event.Continue);
		Continue();
	}

	void Continue()
	{
		parent.Show("LevelMenu");
	}
}
