/*
 * A list row that steps through a list of objects with left/right input or arrow buttons and shows
 * the chosen item's ToString. When loopSelection is off, the ends stop movement and hide the arrow
 * on that side. The arrows are visible only while the row is selected, and each change of value is
 * reported through onValueChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ListToggleItem : ListItem
{
	public List<object> items = new();

	public bool loopSelection;

	public Text itemText;

	public UIButton leftArrow;

	public UIButton rightArrow;

	public System.Action<int> onValueChanged;

	private int selectedIndex_;

	private int down;

	public int count => items.Count;

	public int selectedIndex
	{
		get
		{
			return selectedIndex_;
		}
		// Values past the end are clamped to the last item. Values of -1 or below are kept and
		// show empty text, and selectedItem then returns null. An empty list therefore ends at -1.
		set
		{
			selectedIndex_ = value;
			if (selectedIndex_ >= items.Count) {
				selectedIndex_ = items.Count - 1;
			}
			itemText.text = (selectedIndex_ <= -1) ? "" : selectedItem.ToString();
		}
	}

	public object selectedItem
	{
		get
		{
			if (selectedIndex_ <= -1) {
				return null;
			}
			return items[selectedIndex_];
		}
	}

	/// <summary>
	/// Treats a two-item list as false/true: any index above 0 reads as true.
	/// </summary>
	public bool boolValue
	{
		get
		{
			return selectedIndex > 0;
		}
		set
		{
			selectedIndex = (value ? 1 : 0);
		}
	}

	private void OnEnable()
	{
		// Removing each handler before adding it keeps repeated enables from subscribing twice.
		uiButton.onSelectedChanged -= UpdateArrows;
		uiButton.onSelectedChanged += UpdateArrows;
		leftArrow.onClick -= OnLeftClick;
		leftArrow.onClick += OnLeftClick;
		rightArrow.onClick -= OnRightClick;
		rightArrow.onClick += OnRightClick;
		UpdateArrows(uiButton);
	}

	private void OnDisable()
	{
		uiButton.onSelectedChanged -= UpdateArrows;
		leftArrow.onClick -= OnLeftClick;
		rightArrow.onClick -= OnRightClick;
	}

	private void Update()
	{
		// Input is read only while this row is selected and its menu can be seen and used. If both
		// directions are pressed, left wins.
		if (!uiButton.isSelected || !uiButton.menu.isInteractable || !uiButton.menu.isVisible) {
			return;
		}
		int direction = uiButton.menu.input.GetButtonDown(RewiredActions.Left) ? -1 : (uiButton.menu.input.GetButtonDown(RewiredActions.Right) ? 1 : 0);
		if (direction == -1) {
			if (loopSelection || selectedIndex > 0) {
				selectedIndex = CoreUtil.Loop(selectedIndex - 1, count);
				UpdateArrows(uiButton);
				MenuSounds.Play(MenuSounds.Event.SelectionChanged);
				onValueChanged?.Invoke(selectedIndex);
			}
		}
		else if (direction == 1 && (loopSelection || selectedIndex < count - 1)) {
			selectedIndex = CoreUtil.Loop(selectedIndex + 1, count);
			UpdateArrows(uiButton);
			MenuSounds.Play(MenuSounds.Event.SelectionChanged);
			onValueChanged?.Invoke(selectedIndex);
		}
	}

	/// <summary>
	/// Sets the index from code and raises onValueChanged. Unlike user input, it plays no sound.
	/// </summary>
	public void Select(int index)
	{
		selectedIndex = index;
		UpdateArrows(uiButton);
		onValueChanged?.Invoke(selectedIndex);
	}

	public void UpdateArrows(UIButton button)
	{
		if (uiButton.isSelected) {
			leftArrow.gameObject.SetActive(loopSelection || selectedIndex > 0);
			rightArrow.gameObject.SetActive(loopSelection || selectedIndex < count - 1);
		}
		else {
			leftArrow.gameObject.SetActive(false);
			rightArrow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Arrow clicks do not check the ends. Without looping, they rely on UpdateArrows having hidden
	/// the arrow at that end.
	/// </summary>
	private void OnLeftClick(UIButton button)
	{
		selectedIndex = CoreUtil.Loop(selectedIndex - 1, count);
		UpdateArrows(uiButton);
		MenuSounds.Play(MenuSounds.Event.SelectionChanged);
		onValueChanged?.Invoke(selectedIndex);
	}

	private void OnRightClick(UIButton button)
	{
		selectedIndex = CoreUtil.Loop(selectedIndex + 1, count);
		UpdateArrows(uiButton);
		MenuSounds.Play(MenuSounds.Event.SelectionChanged);
		onValueChanged?.Invoke(selectedIndex);
	}
}
