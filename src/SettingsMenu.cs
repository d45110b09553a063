/*
 * Builds the settings screen from hidden templates and drives it. CreateCategory adds a button to
 * categoryScroll and a cloned, hidden ContentScroll for each category. CreateToggle, CreateSlider
 * and CreateButton then fill those scrolls with rows whose label doubles as their id. Every row
 * carries a change callback that writes Settings.current and a load callback that reads it back;
 * OnShow runs all load callbacks, and OnHide saves. currentScroll records which list is visible,
 * and back, navigation, scrolling and the info panel all act on it. The apply button reads the
 * DISPLAY rows by name and hands them to ScreenManager.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Rewired;

public class SettingsMenu : MenuView
{
	/// <summary>
	/// Category names serve as the scroll object's name and the button id, so GetCategory, GetItem
	/// and ShowCategory match on these exact strings.
	/// </summary>
	public const string CATEGORY_DISPLAY = "DISPLAY";
	public const string CATEGORY_CONTROLS = "CONTROLS";

	/// <summary>
	/// These labels are also row ids, which the apply handler uses to find the DISPLAY toggles.
	/// </summary>
	public const string MONITOR = "MONITOR";
	public const string WINDOW_MODE = "WINDOW MODE";
	public const string RESOLUTION = "RESOLUTION";

	public ContentScroll categoryScroll;
	public UIScroll categoryUIScroll;
	public ContentScroll scrollTemplate;

	/// <summary>
	/// The order of these values matches the FPS toggle's item order, so a toggle index maps
	/// straight to a rate.
	/// </summary>
	byte[] frameRates = { 30, 60, 120, 144, 0 };

	public List<ContentScroll> categories = new List<ContentScroll>();

	/// <summary>
	/// Holds the list now on screen: categoryScroll or one category's scroll.
	/// </summary>
	private ContentScroll currentScroll = null;

	public ListItem buttonTemplate;
	public ListToggleItem toggleTemplate;
	public ListSliderItem sliderTemplate;

	public RectTransform infoPanel;
	public Text infoText;

	public UIButton backButton, applyButton;

	MenuView bindingMenu_;
	/// <summary>
	/// Looked up on first use and cached afterwards.
	/// </summary>
	MenuView bindingMenu { get { return bindingMenu_ ?? (bindingMenu_ = GetViewByType<KeyBindingMenu>()); } }

	protected override void OnInitialize()
	{
		ListToggleItem toggle = null;

		// When a Game exists the menu is opened during play, and the view's flags are cleared.
		if (Singleton<Game>.Exists) flags = Flags.None;

		ContentScroll cat = null;

		cat = CreateCategory(CATEGORY_DISPLAY);
		// The change callback is empty because the value is only read when apply is pressed. The
		// load callback casts the enum to an index, so the item order below must follow the enum's
		// values.
		toggle = CreateToggle(cat, WINDOW_MODE, (index) => { }, item =>
		{
			((ListToggleItem)item).selectedIndex = (int)ScreenManager.windowMode;
		});

		toggle.items.Add("WINDOWED");
		toggle.items.Add("FULLSCREEN");

		toggle = CreateToggle(cat, MONITOR, (index) => { }, item =>
		{
			((ListToggleItem)item).selectedIndex = ScreenManager.monitorIndex;
		});

		// Monitors are labelled from 1, so with two displays the items are "1" and "2".
		var monitors = new string[Display.displays.Length];

		for (int i = 0; i < monitors.Length; i++)
			monitors[i] = (i + 1).ToString();

		toggle.items.AddRange(monitors);
		// The monitor row is hidden when only one display exists.
		toggle.gameObject.SetActive(Display.displays.Length > 1);

		// Items for this row are filled by UpdateResolutions, which runs from OnShow and after
		// apply.
		toggle = CreateToggle(cat, RESOLUTION, (index) => { }, item => {});

		toggle = CreateToggle(cat, "FPS LIMIT", (index) =>
		{
			Core.SetTargetFrameRate(Settings.current.fpsLimit = frameRates[index]);
		}, item =>
		{
			// Falls back to index 4 (the final 0 entry) when the stored limit is not in the table.
			// For example, a stored 60 gives index 1 and a stored 75 gives 4.
			var fpsValue = 4;

			for (var i = 0; i < frameRates.Length; i++)
			{
				if (frameRates[i] == Settings.current.fpsLimit)
				{
					fpsValue = i;
					break;
				}
			}

			((ListToggleItem)item).selectedIndex = fpsValue;
		});

		// A 0 entry is labelled "UNLIMITED"; the others show their number, such as "144".
		foreach (var rate in frameRates)
			toggle.items.Add(rate == 0 ? "UNLIMITED" : "" + rate);

		toggle = CreateToggle(cat, "LOCK MOUSE TO WINDOW", index =>
		{
			// The index is stored as a byte: 0 OFF, 1 ON, 2 AUTO, following the items added below.
			Settings.current.mouseLock = (byte)index;
			CCursor.UpdateLockState();
		},
		item =>
		{
			((ListToggleItem)item).selectedIndex = Settings.current.mouseLock;
		});

		toggle.items.AddRange(new string[] { "OFF", "ON", "AUTO" });

		cat = CreateCategory("AUDIO");

		CreateSlider(cat, "SOUND VOLUME", volume =>
		{
			Settings.current.soundVolume = volume;
			AudioCore.soundVolume = volume;
		},
		item =>
		{
			((ListSliderItem)item).value = Settings.current.soundVolume;
		});

		CreateSlider(cat, "MUSIC VOLUME", volume =>
		{
			Settings.current.musicVolume = volume;
			AudioCore.musicVolume = volume;
		},
		item =>
		{
			((ListSliderItem)item).value = Settings.current.musicVolume;
		});

		cat = CreateCategory("GAMEPLAY");

		toggle = CreateToggle(cat, "VIBRATIONS", index =>
		{
			// Sets both the saved setting and the live gamepad flag; only index 1 ("ON") enables
			// vibrations.
			Settings.current.enableVibrations = Singleton<GamepadManager>.Instance.vibrationsEnabled = index == 1;
		},
		item =>
		{
			((ListToggleItem)item).boolValue = Settings.current.enableVibrations;
		});

		toggle.items.AddRange(new[] { "OFF", "ON" });

		toggle = CreateToggle(cat, "GORE", index =>
		{
			// The index is cast straight to GoreType, so the item order must follow that enum.
			Settings.current.goreType = (GoreType)index;
		},
		item =>
		{
			((ListToggleItem)item).selectedIndex = (int)Settings.current.goreType;
		});

		toggle.items.AddRange(new string[] { "OFF", "ON" });

		toggle = CreateToggle(cat, "MOVEMENT TURNING", index =>
		{
			Settings.current.turnToMovementDirection = index != 0;
		},
		item =>
		{
			((ListToggleItem)item).boolValue = Settings.current.turnToMovementDirection;
		});

		toggle.items.AddRange(new string[] { "OFF", "ON" });

		CreateSlider(cat, "ZOOM OUT", value =>
		{
			Settings.current.zoomOut = value;
		},
		item =>
		{
			((ListSliderItem)item).value = Settings.current.zoomOut;
		});

		// The controls category, with its bindings entry, and Credits are only built outside a
		// running game.
		if (!Singleton<Game>.Exists)
		{
			cat = CreateCategory(CATEGORY_CONTROLS);

			toggle = CreateToggle(cat, "XINPUT", index =>
			{
				Settings.current.useXInput = index != 0;
			},
			item =>
			{
				((ListToggleItem)item).boolValue = Settings.current.useXInput;
			});

			toggle.items.AddRange(new string[] { "OFF", "ON" });
			// This tooltip is shown in the info panel when the row is selected.
			toggle.uiButton.tooltip = "Allows use of Xbox 360 controllers, but limits the number of XInput controllers to 4. Changes will take effect after a restart.";

			CreateButton(cat, "BINDINGS", button =>
			{
				MenuSounds.Play(MenuSounds.Event.Continue);
				Show("Bindings");
			});
		}

		if (!Singleton<Game>.Exists)
		{
			// Credits is a plain button in the category list, not a category. It has no id, so
			// clicking it never reaches ShowCategory.
			var item = Instantiate(buttonTemplate);

			item.textElement.text = "CREDITS";
			item.uiButton.onSelectedChanged += OnSelectedChanged;

			categoryScroll.list.Add(item.transform, false);

			item.uiButton.onClick += button =>
			{
				// Tells the credits screen to return to Settings when it finishes.
				Credits.continueToMenu = "Settings";
				parent.Show("Credits");
			};
		}
		// The menu opens on the category list.
		currentScroll = categoryScroll;

		// Templates are hidden only after every clone exists, because Instantiate copies the
		// active state and clones made later would start hidden.
		buttonTemplate.gameObject.SetActive(false);
		toggleTemplate.gameObject.SetActive(false);
		sliderTemplate.gameObject.SetActive(false);
		scrollTemplate.gameObject.SetActive(false);

		// From the category list, back leaves the menu (to Pause in game, otherwise to MainMenu).
		// From inside a category, it returns to the list.
		backButton.onClick += button =>
		{
			MenuSounds.Play(MenuSounds.Event.Back);

			if (currentScroll == categoryScroll)
			{
				if (Singleton<Game>.Exists)
				{
					Hide();
					parent.Show("Pause");
				}
				else parent.Show("MainMenu");
			}
			else ShowCategory(null);
		};

		applyButton.onClick += button =>
		{
			MenuSounds.Play(MenuSounds.Event.Continue);

			// With a single display the monitor row is hidden, so index 0 is used.
			var monitorIndex = 0;
			if (Display.displays.Length > 1)
			{
				monitorIndex = GetItem<ListToggleItem>(CATEGORY_DISPLAY, MONITOR).selectedIndex;
			}

			// Resolution items are ResolutionItem objects added by UpdateResolutions, which is why
			// the cast holds.
			var res = (ResolutionItem)GetItem<ListToggleItem>(CATEGORY_DISPLAY, RESOLUTION).selectedItem;

			ScreenManager.instance.SetResolution(
				monitorIndex,
				res.width, res.height, (WindowMode)GetItem<ListToggleItem>(CATEGORY_DISPLAY, WINDOW_MODE).selectedIndex, 0, () =>
			{
				UpdateResolutions();
				toggle = GetItem<ListToggleItem>(CATEGORY_DISPLAY, MONITOR);
				toggle.gameObject.SetActive(Display.displays.Length > 1);
				GetCategory(CATEGORY_DISPLAY).list.UpdateLayout();
			});
		};

		// Selecting the first category gives keyboard and gamepad navigation a starting point.
		categoryScroll.list.Get<UIButton>(0).Select();
		categoryScroll.uiScroll.onScroll += ScrollContent;
	}

	void ScrollContent(float scrollValue)
	{
		// Moves about 50 pixels per scroll unit, expressed as a fraction of the overflow height.
		// For example, content 1000 high in a 500 viewport with scrollValue 1 lowers the value by
		// 50/500 = 0.1, clamped to 0..1.
		currentScroll.value = Mathf.Clamp01(currentScroll.value - scrollValue * 50f / (currentScroll.content.GetComponent<RectTransform>().rect.height - currentScroll.GetComponent<RectTransform>().rect.height));
	}

	/// <summary>
	/// Each category's scroll is placed beside the template and named after the category, which is
	/// the key used for every later lookup. It stays hidden until ShowCategory shows it.
	/// </summary>
	ContentScroll CreateCategory(string categoryName)
	{
		var btn = Instantiate(buttonTemplate);

		btn.textElement.text = categoryName;
		btn.uiButton.id = categoryName;
		categoryScroll.list.Add(btn.transform, false);
		btn.uiButton.onSelectedChanged += OnSelectedChanged;
		btn.uiButton.onClick += OnCategoryButtonClick;

		var scroll = Instantiate(scrollTemplate);
		scroll.transform.SetParent(scrollTemplate.transform.parent, false);
		categories.Add(scroll);

		scroll.gameObject.SetActive(false);
		scroll.name = categoryName;
		scroll.uiScroll.onScroll += ScrollContent;

		return scroll;
	}

	/// <summary>
	/// The label becomes the row id, so labels must be unique within a category for GetItem to find
	/// the right row.
	/// </summary>
	ListToggleItem CreateToggle(ContentScroll scroll, string label, Action<int> onValueChanged, Action<ListItem> onLoadValue)
	{
		var toggle = Instantiate(toggleTemplate);

		toggle.textElement.text = label;
		toggle.uiButton.id = label;
		toggle.onValueChanged += onValueChanged;
		toggle.onLoadValue += onLoadValue;

		scroll.list.Add(toggle.transform, false);

		toggle.uiButton.onSelectedChanged += OnSelectedChanged;

		return toggle;
	}

	/// <summary>
	/// Same wiring as CreateToggle, with a float change callback.
	/// </summary>
	ListSliderItem CreateSlider(ContentScroll scroll, string label, Action<float> onValueChanged, Action<ListItem> onLoadValue)
	{
		var slider = Instantiate(sliderTemplate);

		slider.textElement.text = label;
		slider.uiButton.id = label;
		slider.onValueChanged += onValueChanged;
		slider.onLoadValue += onLoadValue;

		scroll.list.Add(slider.transform, false);

		slider.uiButton.onSelectedChanged += OnSelectedChanged;

		return slider;
	}

	/// <summary>
	/// Buttons get a click action instead of change and load callbacks.
	/// </summary>
	ListItem CreateButton(ContentScroll scroll, string label, Action<UIButton> onClick)
	{
		var item = Instantiate(buttonTemplate);

		item.textElement.text = label;
		item.uiButton.id = label;
		item.uiButton.onClick += onClick;

		scroll.list.Add(item.transform, false);

		item.uiButton.onSelectedChanged += OnSelectedChanged;

		return item;
	}

	/// <summary>
	/// Returns the first scroll with this name, or null.
	/// </summary>
	ContentScroll GetCategory(string categoryName)
	{
		foreach (var category in categories)
		{
			if (category.name == categoryName)
				return category;
		}

		return null;
	}

	/// <summary>
	/// Scans only the first category with the given name and stops there. It returns the row whose
	/// UIButton id matches, or null when nothing matches.
	/// </summary>
	T GetItem<T>(string categoryName, string id) where T : ListItem
	{
		foreach (var cat in categories)
		{
			if (cat.name == categoryName)
			{
				foreach (RectTransform item in cat.list.items)
				{
					if (item.GetComponent<UIButton>().id == id)
						return item.GetComponent<T>();
				}
				break;
			}
		}
		return null;
	}

	/// <summary>
	/// Rebuilds the resolution items from ScreenManager, then selects its current index and
	/// refreshes the arrow state so it reflects the new item count.
	/// </summary>
	void UpdateResolutions()
	{
		var resolutions = GetItem<ListToggleItem>(CATEGORY_DISPLAY, RESOLUTION);

		if (null != resolutions)
		{
			resolutions.items.Clear();

			foreach (var res in ScreenManager.instance.resolutions)
				resolutions.items.Add(new ResolutionItem(res));
		}
		resolutions.selectedIndex = ScreenManager.instance.selectedResolutionIndex;
		resolutions.UpdateArrows(resolutions.uiButton);
	}

	/// <summary>
	/// Refreshes the dynamic lists first, then runs every row's load callback so each control shows
	/// the current Settings values.
	/// </summary>
	protected override void OnShow()
	{
		if (!Singleton<Game>.Exists)
		{
			parent.GetViewByType<UIPlayerSlotManager>().ShowAndUpdate(true, true, false);
		}
		UpdateResolutions();

		try
		{
			// Any exception from refreshing display data is swallowed, so the menu still opens.
			ScreenManager.UpdateDisplayData();
		}
		catch {}

		foreach (var category in categories)
		{
			foreach (RectTransform item in category.list.items)
			{
				var listItem = item.GetComponent<ListItem>();

				if (listItem.onLoadValue != null)
					listItem.onLoadValue(listItem);
			}
		}
		// The category list is made visible each time the menu is shown.
		categoryScroll.gameObject.SetActive(true);
	}

	/// <summary>
	/// A null name returns to the category list. Otherwise the named category's scroll replaces the
	/// current one and its first row is selected.
	/// </summary>
	void ShowCategory(string categoryName)
	{
		if (categoryName == null)
		{
			currentScroll.gameObject.SetActive(false);
			currentScroll = categoryScroll;
			currentScroll.gameObject.SetActive(true);
		}
		else
		{
			ContentScroll activeScroll = null;

			for (int i = 0; i < categories.Count; i++)
			{
				if (categories[i].name == categoryName)
				{
					activeScroll = categories[i];
					break;
				}
			}
			currentScroll.gameObject.SetActive(false);
			currentScroll = activeScroll;
			currentScroll.gameObject.SetActive(true);

			// Make sure first item is selected
			currentScroll.list.Get<UIButton>(0).Select();
		}
		// Tooltip state follows the newly shown list.
		UpdateInfoPanel();
	}

	/// <summary>
	/// Settings are saved whenever the menu closes, and are also applied right away during play.
	/// </summary>
	protected override void OnHide()
	{
		if (Settings.current != null)
		{
			Settings.current.Save();

			if (Singleton<Game>.Exists)
				Settings.current.ApplyInGame();
			}
	}

	protected override void OnUpdate()
	{
		// Input is ignored while the binding menu covers this one outside a game. The apply button
		// is only shown in DISPLAY, the only category it reads.
		if (Singleton<Game>.Exists || !bindingMenu.isVisible)
		{
			applyButton.gameObject.SetActive(currentScroll.name == CATEGORY_DISPLAY);

			if (input.GetButtonDown(GlobalButtons.UI_UP))
				UIButton.SelectPrev(currentScroll.list.items);
			else if (input.GetButtonDown(GlobalButtons.UI_DOWN))
				UIButton.SelectNext(currentScroll.list.items);
		}
	}

	/// <summary>
	/// Keeps the selected row scrolled into view and updates the tooltip. The sound is skipped for
	/// script selections, such as the Select calls in OnInitialize and ShowCategory.
	/// </summary>
	void OnSelectedChanged(UIButton button)
	{
		if (button.isSelected)
		{
			currentScroll.ScrollToView(button.rectTransform.localPosition, button.rectTransform.rect.size);
			UpdateInfoPanel();

			if (button.selectedWith != UIButton.SelectedWith.Script)
				MenuSounds.Play(MenuSounds.Event.SelectionChanged);
		}
	}

	/// <summary>
	/// The panel is shown only for rows with a tooltip and is moved vertically to line up with the
	/// selected row.
	/// </summary>
	void UpdateInfoPanel()
	{
		var selectedButton = UIButton.GetSelected(currentScroll.list.items);

		if (null == selectedButton)
			return;

		infoPanel.gameObject.SetActive(!string.IsNullOrEmpty(selectedButton.tooltip));

		if (!string.IsNullOrEmpty(selectedButton.tooltip))
		{
			infoText.text = selectedButton.tooltip;
			infoPanel.position = new Vector3(infoPanel.position.x, selectedButton.rectTransform.position.y, infoPanel.position.z);
		}
	}

	/// <summary>
	/// The button id is the category name set in CreateCategory.
	/// </summary>
	void OnCategoryButtonClick(UIButton button)
	{
		ShowCategory(button.id);
		MenuSounds.Play(MenuSounds.Event.Continue);
	}
}
