/*
 * Shows an end-of-game summary with the win count, the time played and paged charts that split
 * each stat across the active players. OnInitialize clones the first chart into chartCount
 * side-by-side charts and wires wrap-around paging. OnShow fades the content in, fills the texts
 * and chart colours, and draws the current page. Skip runs when continue is clicked or when there
 * is no save. It fades out, deletes the saved game if there is one, sets the flag that puts
 * Credits in post-game mode, and shows Credits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinalResultScreen : MenuView
{
	public UIButton continueButton;

	public UIButton prevStatsButton;

	public UIButton nextStatsButton;

	public ResultChartItem[] charts;

	public int chartCount = 3;

	public float chartSpacing = 10f;

	public List<GameStat> stats = new List<GameStat>();

	public List<string> statNames = new List<string>();

	public int chartGroupPage;

	public Text pageText;

	public UIFade uiFade;

	public Text levelsCompletedText;

	public Text timePlayedText;

	public GameObject content;

	protected override void OnInitialize()
	{
		continueButton.onClick += delegate
		{
			Skip();
		};
		ResultChartItem resultChartItem = charts[0];
		float width = (resultChartItem.transform as RectTransform).rect.width;
		charts = new ResultChartItem[chartCount];
		charts[0] = resultChartItem;
		// Chart 0 moves left by one width plus spacing, and the clones follow at steps of width
		// plus spacing. For example, with width 300, spacing 10, an original x of 0 and three
		// charts, they sit at -310, 0 and 310.
		charts[0].rectTransform.anchoredPosition = new Vector2(charts[0].rectTransform.anchoredPosition.x - chartSpacing - width, 0f);
		for (int i = 1; i < chartCount; i++)
		{
			charts[i] = Object.Instantiate(resultChartItem);
			charts[i].transform.SetParent(resultChartItem.transform.parent, worldPositionStays: false);
			charts[i].rectTransform.anchoredPosition = new Vector2(charts[0].rectTransform.anchoredPosition.x + (float)i * (chartSpacing + width), 0f);
		}
		prevStatsButton.onClick += delegate
		{
			chartGroupPage--;
			if (chartGroupPage < 0)
			{
				// The last page index is (stats.Count - 1) / chartCount, truncated. With 7 stats
				// and 3 charts that is 2, so the pages are 0 to 2.
				chartGroupPage = (int)((float)(stats.Count - 1) / (float)chartCount);
			}
			UpdateStatChart(instant: true);
		};
		nextStatsButton.onClick += delegate
		{
			chartGroupPage++;
			if (chartGroupPage > (int)((float)(stats.Count - 1) / (float)chartCount))
			{
				chartGroupPage = 0;
			}
			UpdateStatChart(instant: true);
		};
	}

	protected override void OnShow()
	{
		parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate();
		CCursor.SetCursor(CCursor.Type.Cursor, overrideOtherCursors: true);
		content.SetActive(value: false);
		// The content stays hidden until this fade-out finishes. It is then shown and faded in,
		// and continue only becomes clickable after the fade-in.
		uiFade.SetValue(0.01f);
		continueButton.interactable = false;
		uiFade.FadeOut(delegate
		{
			content.SetActive(value: true);
			uiFade.FadeIn(delegate
			{
				continueButton.interactable = true;
			});
		});
		SaveData save = Session.current.save;
		if (save == null)
		{
			Skip();
			return;
		}
		levelsCompletedText.text = save.stats.wins.ToString();
		// Seconds are truncated to whole seconds. For example, 3725 displays as 01:02:05.
		System.TimeSpan timeSpan = new System.TimeSpan(0, 0, (int)save.stats.timePlayed);
		timePlayedText.text = timeSpan.ToString();
		List<Color> list = new List<Color>();
		List<Color> list2 = new List<Color>();
		// UpdateStatChart calls GetActiveSlots with the same arguments, so each colour lines up
		// with that slot's value.
		PlayerSlot[] activeSlots = PlayersManager.GetActiveSlots(0, 2, 3, 1);
		foreach (PlayerSlot playerSlot in activeSlots)
		{
			list.Add(playerSlot.info.color.mainColor);
			list2.Add(playerSlot.info.color.uiText);
		}
		for (int j = 0; j < chartCount; j++)
		{
			charts[j].chart.SetColors(list.ToArray(), list2.ToArray());
		}
		UpdateStatChart(instant: true);
		// The paging buttons appear only when the stats don't fit on one page.
		prevStatsButton.gameObject.SetActive(stats.Count > chartCount);
		nextStatsButton.gameObject.SetActive(stats.Count > chartCount);
		TitleStateManager.SetState(TitleState.PostGameMenu);
	}

	protected override void OnUpdate()
	{
		_ = uiFade.value;
	}

	private void Skip()
	{
		continueButton.interactable = false;
		uiFade.FadeOut(delegate
		{
			if (Session.current.savedGame)
			{
				SavesManager.DeleteSave(Session.current.save.file);
			}
			Core.skipInputFrame = true;
			Core.showEndCredits = true;
			parent.Show("Credits");
		});
	}

	private void UpdateStatChart(bool instant)
	{
		PlayerSlot[] activeSlots = PlayersManager.GetActiveSlots(0, 2, 3, 1);
		float[] array = new float[activeSlots.Length];
		// With 7 stats and 3 charts, the first page reads "1/3".
		pageText.text = chartGroupPage + 1 + "/" + ((int)((float)(stats.Count - 1) / (float)chartCount) + 1);
		for (int i = 0; i < chartCount; i++)
		{
			int statIndex = i + chartCount * chartGroupPage;
			// On the last page of 7 stats, the indices are 6, 7 and 8, so only the first chart is
			// shown.
			if (statIndex >= stats.Count)
			{
				charts[i].gameObject.SetActive(value: false);
				continue;
			}
			charts[i].gameObject.SetActive(value: true);
			GameStat stat = stats[statIndex];
			charts[i].title.text = statNames[statIndex];
			float total = 0f;
			for (int j = 0; j < array.Length; j++)
			{
				array[j] = StatUtil.GetGameStat(stat, activeSlots[j].index, true);
			}
			for (int k = 0; k < array.Length; k++)
			{
				total += array[k];
			}
			// The header shows the sum of all players' values, rounded to an integer.
			charts[i].chartValue.text = string.Concat(Mathf.RoundToInt(total));
			charts[i].chart.SetValues(array, instant);
		}
	}
}
