using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of tabs stepped through one at a time with Next and Prev, wrapping at both ends. A step
/// raises OnChangeBegin at once and OnChangeEnd when the change animation of changeTime (unscaled)
/// is over; meanwhile changing is true. Setting targetIndex directly steps there the same way;
/// SetIndex jumps there at once and raises only OnChangeEnd, and only when the index changes.
/// </summary>
public class TabScroll : MonoBehaviour
{
	public List<TabScrollItemData> items = new List<TabScrollItemData>();

	public Text titleText;

	public GraphicState titleState;

	public float changeTime = 0.2f;

	public int targetIndex;

	public event Action<int> OnChangeBegin;

	public event Action<int> OnChangeEnd;

	private int currentIndex;

	private float changeTimeLeft;

	public bool changing
	{
		get
		{
			return changeTimeLeft > 0f || targetIndex != currentIndex;
		}
	}

	public void Next()
	{
		Step(1);
	}

	public void Prev()
	{
		Step(-1);
	}

	public void SetIndex(int index)
	{
		targetIndex = index;
		changeTimeLeft = 0f;
		if (currentIndex != index)
		{
			currentIndex = index;
			UpdateView();
			if (OnChangeEnd != null)
			{
				OnChangeEnd(index);
			}
			return;
		}
		UpdateView();
	}

	private void Step(int d)
	{
		if (items.Count == 0)
		{
			return;
		}
		targetIndex = (targetIndex + d + items.Count) % items.Count;
		BeginChange();
	}

	private void BeginChange()
	{
		currentIndex = targetIndex;
		changeTimeLeft = changeTime;
		UpdateView();
		if (OnChangeBegin != null)
		{
			OnChangeBegin(targetIndex);
		}
	}

	private void UpdateView()
	{
		if (targetIndex < 0 || targetIndex >= items.Count)
		{
			return;
		}
		if (titleText != null)
		{
			titleText.text = items[targetIndex].title;
		}
		if (titleState != null)
		{
			titleState.SetState(items[targetIndex].stateIndex);
		}
	}

	private void Update()
	{
		if (targetIndex != currentIndex)
		{
			BeginChange();
		}
		if (changeTimeLeft > 0f)
		{
			changeTimeLeft -= Time.unscaledDeltaTime;
			if (changeTimeLeft <= 0f)
			{
				changeTimeLeft = 0f;
				if (OnChangeEnd != null)
				{
					OnChangeEnd(targetIndex);
				}
			}
		}
	}
}
