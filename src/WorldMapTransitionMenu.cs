/*
 * Plays the post-game world map transition behind a fade, then opens the story screen or the level
 * menu. This happens when the animation finishes or when Continue is held for skipHoldTime.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldMapTransitionMenu : MenuView
{
	public Image skipFillImage;

	public UIFade uiFade;

	public GameObject content;

	public PostgameWorldmap worldMap;

	public float skipHoldTime = 1f;

	protected override void OnShow()
	{
		worldMap.InitializeTransition();
		content.SetActive(value: false);
		uiFade.SetValue(0.01f);
		uiFade.FadeOut(delegate
		{
			content.SetActive(value: true);
			uiFade.FadeIn();
		});
		TitleStateManager.SetState(TitleState.PostGameMenu);
	}

	protected override void OnUpdate()
	{
		// Nothing below runs until uiFade reports a value of 1.
		if (!(uiFade.value >= 1f))
		{
			return;
		}
		if (!worldMap.isStarted)
		{
			worldMap.BeginAnimateTransition();
		}
		else if (worldMap.isFinished)
		{
			Skip();
		}
		if (CInput.GetButton(RewiredActions.Continue))
		{
			// Unscaled time keeps the hold independent of time scale; with skipHoldTime 1 the bar
			// fills after one second held, and letting go resets it.
			skipFillImage.fillAmount += Time.unscaledDeltaTime / skipHoldTime;
			if (skipFillImage.fillAmount >= 1f)
			{
				Skip();
			}
		}
		else
		{
			skipFillImage.fillAmount = 0f;
		}
		base.OnUpdate();
	}

	private void Skip()
	{
		skipFillImage.fillAmount = 0f;
		uiFade.FadeOut(delegate
		{
			// UIPlayerSlotManager checks this flag before detecting joins.
			Core.skipInputFrame = true;
			MetamapLayoutData layoutData = ChapterDatabase.GetLayoutData(Session.current.save);
			// A non-empty description for the chapter at the first layer's ring shows the story
			// screen first.
			if (!string.IsNullOrEmpty(layoutData.chapters[layoutData.layers[0].ring].description))
			{
				StoryScreen.storyText = layoutData.chapters[layoutData.layers[0].ring].description;
				base.parent.Show("StoryScreen", instant: true);
			}
			else
			{
				base.parent.Show("LevelMenu", instant: true);
			}
		});
	}
}
