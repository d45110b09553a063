/*
 * Lists rebindable actions as buttons cloned from a hidden template. Clicking an entry locks the
 * list, hides back, and enters binding mode. While binding, OnUpdate polls the player's own
 * devices for the first button press, or failing that any axis. BindButton then applies that input
 * to the entry, unlocks the list and sets bindingChanged, which makes OnHide save the settings.
 * Outside binding mode, up and down move the selection.
 */
using Rewired;
using UnityEngine;

public class KeyBindingMenu : MenuView
{
	public UIButton backButton;

	public ContentScroll listScroll;

	public ListBindingItem itemTemplate;

	private bool skipInput;

	private bool binding;

	private ListBindingItem bindingItem;

	public static bool bindingChanged;

	protected override void OnInitialize()
	{
		itemTemplate.gameObject.SetActive(value: false);
		backButton.onClick += delegate
		{
			MenuSounds.Play(MenuSounds.Event.Back);
			parent.Show("Menu");
		};
		listScroll.uiScroll.onScroll += ScrollContent;
	}

	protected override void OnShow()
	{
		listScroll.list.Clear();
		if (input.controllers.hasMouse)
		{
			// Left and right share action 8, and up and down share 9, told apart by pole. These
			// four entries exist only when the player's controllers include a mouse.
			CreateListItem("Move Left", 8, Pole.Negative);
			CreateListItem("Move Right", 8);
			CreateListItem("Move Up", 9);
			CreateListItem("Move Down", 9, Pole.Negative);
		}
		CreateListItem("Fire Left", 4);
		CreateListItem("Fire Right", 5);
		CreateListItem("Reload Left", 6);
		CreateListItem("Reload Right", 7);
		CreateListItem("Melee", 45);
		CreateListItem("Interact", 12);
		CreateListItem("Ability 1", 13);
		CreateListItem("Ability 2", 14);
		CreateListItem("Ability 3", 15);
		CreateListItem("Run", 16);
		CreateListItem("Pause", 17);
		CreateListItem("Map", 18);
		// Selecting by script makes OnSelectedChanged play the selection sound.
		listScroll.list.Get<UIButton>(0).Select(UIButton.SelectedWith.Script, instant: false);
	}

	private ListBindingItem CreateListItem(string label, int actionId, Pole axisContribution = Pole.Positive)
	{
		ListBindingItem clone = Object.Instantiate(itemTemplate);
		clone.gameObject.SetActive(value: true);
		clone.textElement.text = label;
		clone.uiButton.id = label;
		listScroll.list.Add(clone.transform, skipLayout: false);
		clone.uiButton.onSelectedChanged += OnSelectedChanged;
		clone.uiButton.onClick += OnBindingClick;
		clone.actionId = actionId;
		clone.axisContribution = axisContribution;
		clone.SetIcon(input);
		return clone;
	}

	private void OnSelectedChanged(UIButton button)
	{
		if (button.isSelected)
		{
			listScroll.ScrollToView(button.rectTransform.localPosition, button.rectTransform.rect.size);
			if (button.selectedWith == UIButton.SelectedWith.Script)
			{
				MenuSounds.Play(MenuSounds.Event.SelectionChanged);
			}
		}
	}

	private void OnBindingClick(UIButton button)
	{
		// BindButton sets skipInput and the next OnUpdate clears it. A click arriving in the same
		// frame as a completed binding, such as the bound press itself, is therefore ignored.
		if (button.isInteractable && !skipInput)
		{
			listScroll.list.CallForAll(delegate(UIButton b)
			{
				b.interactable = false;
			});
			backButton.gameObject.SetActive(value: false);
			bindingItem = button.GetComponent<ListBindingItem>();
			bindingItem.iconButton.icon.enabled = false;
			bindingItem.iconButton.enabled = false;
			binding = true;
			MenuSounds.Play(MenuSounds.Event.Continue);
		}
	}

	private void BindButton(ControllerPollingInfo info)
	{
		binding = false;
		skipInput = true;
		bindingItem.Replace(input, info);
		bindingChanged = true;
		listScroll.list.CallForAll(delegate(UIButton b)
		{
			b.interactable = true;
		});
		backButton.gameObject.SetActive(value: true);
		bindingItem.iconButton.icon.enabled = true;
		bindingItem.iconButton.enabled = true;
		bindingItem = null;
		MenuSounds.Play(MenuSounds.Event.Continue);
	}

	private void ScrollContent(float scrollValue)
	{
		// Each scroll unit moves 50 units of content, normalised by how far the content overflows
		// the view. For example, with content 1000 high and a view 500 high, one unit lowers the
		// value by 0.1. The result is clamped to the range 0 to 1.
		listScroll.value = Mathf.Clamp01(listScroll.value - scrollValue * 50f / (listScroll.content.GetComponent<RectTransform>().rect.height - listScroll.GetComponent<RectTransform>().rect.height));
	}

	protected override void OnUpdate()
	{
		skipInput = false;
		if (binding)
		{
			// Binding waits while Core.skipInputFrame is set.
			if (Core.skipInputFrame)
			{
				return;
			}
			Controller lastActiveController = ReInput.controllers.GetLastActiveController();
			if (lastActiveController == null)
			{
				return;
			}
			// Only the player's own devices are accepted: keyboard or mouse when the player has a
			// mouse, or the player's first joystick.
			if (((lastActiveController.type == ControllerType.Keyboard || lastActiveController.type == ControllerType.Mouse) && input.controllers.hasMouse) || (input.controllers.joystickCount > 0 && lastActiveController == input.controllers.Joysticks[0]))
			{
				// Buttons on that controller are polled first. The axis poll that follows covers
				// every controller.
				ControllerPollingInfo controllerPollingInfo = ReInput.controllers.polling.PollControllerForFirstButtonDown(lastActiveController.type, lastActiveController.id);
				if (controllerPollingInfo.success)
				{
					BindButton(controllerPollingInfo);
					return;
				}
				controllerPollingInfo = ReInput.controllers.polling.PollAllControllersForFirstAxis();
				if (controllerPollingInfo.success)
				{
					BindButton(controllerPollingInfo);
				}
			}
		}
		else if (input.GetButtonDown(RewiredActions.Up))
		{
			UIButton.SelectPrev(listScroll.list.items);
		}
		else if (input.GetButtonDown(RewiredActions.Down))
		{
			UIButton.SelectNext(listScroll.list.items);
		}
	}

	protected override void OnHide()
	{
		// Settings are written only when some binding was replaced.
		if (bindingChanged)
		{
			Settings.current.Save();
		}
	}
}
