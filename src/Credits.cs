/*
 * Scrolls a block of credits upward from just below its parent's visible area until it has passed
 * out of view at the top, then fades out and shows another view. OnShow resets the position, fades
 * and title state, and OnUpdate moves the content each frame. OnCreditsDone is reached either by
 * the end of the scroll or by the back button. It shows continueToMenu once and clears it, or
 * otherwise shows the main menu. If a player slot change leaves no main slot, the title screen is
 * shown instead.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class Credits : MenuView
{
	public static string continueToMenu;

	public RectTransform content;

	private bool done;

	public UIFade backButtonFade;

	public GraphicState backButtonState;

	public UIButton backButton;

	public Image skipFillImage;

	public UIFade uiFade;

	public float scrollSpeed = 40f;

	public float skipHoldTime = 1f;

	private void OnEnable()
	{
		// Removing before adding keeps the handler subscribed at most once.
		PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
		PlayersManager.onPlayerSlotChanged += OnPlayerSlotChanged;
	}

	private void OnDisable()
	{
		PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
	}

	private void OnDestroy()
	{
		OnDisable();
	}

	private void OnPlayerSlotChanged(PlayerSlot playerSlot)
	{
		if (PlayersManager.mainSlot == null)
		{
			parent.Show("TitleScreen");
		}
	}

	protected override void OnInitialize()
	{
		backButton.onClick += delegate
		{
			OnCreditsDone();
		};
	}

	protected override void OnShow()
	{
		parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(true, false, false);
		// The start y puts the content fully below the parent. For example, with a parent 1080
		// high and content 3000 high, y is -540 - 1500 = -2040.
		content.anchoredPosition = new Vector2(0f, (content.parent as RectTransform).rect.height * -0.5f - content.rect.height * 0.5f);
		done = false;
		if (null != skipFillImage)
		{
			skipFillImage.fillAmount = 0f;
		}
		backButtonFade.SetValue(0f);
		backButtonFade.FadeIn();
		uiFade.SetValue(1f);
		// FinalResultScreen.Skip sets this flag. Clearing it here means only this one showing
		// takes the post-game branch.
		if (Core.showEndCredits)
		{
			Core.showEndCredits = false;
			backButtonState.SetState(1, instant: false);
			TitleStateManager.SetState(TitleState.PostGameMenu);
		}
		else
		{
			backButtonState.SetState(0, instant: false);
			TitleStateManager.SetState(TitleState.Credits);
		}
	}

	protected override void OnUpdate()
	{
		// Unscaled time keeps the scroll moving even when the time scale is zero.
		content.anchoredPosition += new Vector2(0f, scrollSpeed * Time.unscaledDeltaTime);
		// The end threshold mirrors the start: +2040 in the example above. That is 4080 units of
		// travel, which takes 102 seconds at the default speed of 40.
		if (!done && content.anchoredPosition.y > (content.parent as RectTransform).rect.height * 0.5f + content.rect.height * 0.5f)
		{
			OnCreditsDone();
		}
	}

	private void OnCreditsDone()
	{
		// Setting done stops OnUpdate from calling this again every frame while the fade runs.
		done = true;
		uiFade.FadeOut(delegate
		{
			done = false;
			if (continueToMenu != null)
			{
				parent.Show(continueToMenu);
				continueToMenu = null;
			}
			else
			{
				parent.Show("MainMenu");
			}
		});
	}
}
