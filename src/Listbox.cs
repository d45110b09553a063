using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolling list of buttons with one selected entry. Entries are clones of template placed in
/// contentScroll's ListLayout; selectionChanged gets the index of the newly selected entry.
/// </summary>
public class Listbox : MonoBehaviour
{
	public UIButton template;

	public ContentScroll contentScroll;

	public Action<int> selectionChanged;

	private List<UIButton> items = new();

	private int selectedIndex = -1;

	/// <summary>
	/// With skipLayout the list is laid out only on the next Rearrange, so many entries can be
	/// added at once.
	/// </summary>
	public void Add(UIButton button, bool skipLayout)
	{
		button.gameObject.SetActive(value: true);
		contentScroll.list.Add(button.transform, skipLayout);
		items.Add(button);
		button.onSelect += OnButtonSelect;
	}

	public void Rearrange()
	{
		contentScroll.list.UpdateLayout();
	}

	/// <summary>
	/// Raises selectionChanged even when index is already selected.
	/// </summary>
	public void Select(int index)
	{
		if (selectedIndex >= 0 && selectedIndex != index) {
			items[selectedIndex].Deselect();
		}
		selectedIndex = index;
		UIButton button = items[index];
		button.Select(UIButton.SelectedWith.Script);
		RectTransform rectTransform = button.GetComponent<RectTransform>();
		contentScroll.ScrollToView(rectTransform.localPosition, rectTransform.rect.size);
		selectionChanged?.Invoke(index);
	}

	/// <summary>
	/// Stays on the first entry; nothing is raised there.
	/// </summary>
	public void SelectPrevious()
	{
		if (selectedIndex > 0) {
			Select(selectedIndex - 1);
		}
	}

	/// <summary>
	/// Stays on the last entry; nothing is raised there.
	/// </summary>
	public void SelectNext()
	{
		if (selectedIndex < items.Count - 1) {
			Select(selectedIndex + 1);
		}
	}

	/// <summary>
	/// A button selected by pointer becomes the list's selection.
	/// </summary>
	private void OnButtonSelect(UIButton button)
	{
		int index = items.IndexOf(button);
		if (index != selectedIndex) {
			Select(index);
		}
	}
}
