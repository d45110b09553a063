/*
 * Drives one player's loadout screen, where a category scroll picks a body position and an item
 * scroll picks the part for it. Scrolling the category fades the preview camera and then rebuilds
 * itemArray and the item titles side by side, so an item scroll index maps straight to itemArray.
 * Starting an item change writes the part into slot.info.parts and onto the preview model, then
 * refreshes the stat panel and fuel readout. OnShow restores the saved category and parts,
 * OnUpdate shows the intro once, turns the preview and colours the fuel gauges, and the leave
 * button either returns the main input to the level menu or asks another player to confirm
 * leaving.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class LoadoutPage : MenuView {

	public Text nameText;
	public TabScroll categoryScroll;
	public TabScroll itemScroll;

	public PlayerModelPreviewImage previewImage;
	public GraphicState backButtonState;
	public GameObject buttonPanel;
	public GameObject leavePrompt;

	public Text infoText;
	public Text partInfoLabels;
	public Text partInfoValues;
	public Text cellCostText;
	public GameObject requirementsGameObject;
	public Text requirementsText;
	public Text fuelConsumptionText;
	public Image[] fuelConsumptionGauges;
	public Color fuelConsumptionOKColor;
	public Color fuelConsumptionTooHighColor;

	public bool showTotalFuel;
	public bool showLockedParts;

	/// <summary>
	/// When true, stat lines whose modifier is neutral are left out and the rest show only the
	/// change; when false every stat shows its total with the change in brackets.
	/// </summary>
	public bool showOnlyChangedStats = true;

	public PlayerPageManager playerPage;

	private float fuelConsumption;

	public LoadoutMenu loadoutMenu;
	/// <summary>
	/// Reset in OnShow so OnUpdate checks the intro setting once per showing of the page.
	/// </summary>
	private bool tutorialShown;

	/// <summary>
	/// Binds the preview model to this slot's player info; cameraInstance and model are used right
	/// after Initialize, so Initialize has to come first.
	/// </summary>
	protected override void OnInitialize() {
		categoryScroll.OnChangeBegin += OnCategoryChangeBegin;
		categoryScroll.OnChangeEnd += OnCategoryChangeEnd;
		itemScroll.OnChangeBegin += OnItemChangeBegin;
		itemScroll.OnChangeEnd += OnItemChangeEnd;

		abilityMenuButton.onClick += OnAbilityMenuButtonClick;
		codexMenuButton.onClick += OnCodexMenuButtonClick;
		leaveButton.onClick += OnLeaveButtonClick;
		prevCategoryButton.onClick += OnPrevCategoryButtonClick;
		nextCategoryButton.onClick += OnNextCategoryButtonClick;
		nextItemButton.onClick += NextItem;
		prevItemButton.onClick += PrevItem;

		previewImage.transform.parent.gameObject.SetActive(true);
		previewImage.Initialize(slot.index);
		previewImage.cameraInstance.gameObject.SetActive(true);
		previewImage.model.playerInfo = slot.info;
		confirmLeaveButton.onClick += OnConfirmLeaveButtonClick;
		cancelLeaveButton.onClick += OnCancelLeaveButtonClick;
	}

	/// <summary>
	/// True while the leave confirmation prompt is active; item changes, preview rotation, gauge
	/// updates and the codex and ability buttons are all held back during it.
	/// </summary>
	public bool leaving {
		get{ return leavePrompt.activeSelf; }
	}

	protected override void OnShow() {
		if(previewImage.cameraInstance != null) {
			previewImage.cameraInstance.SetCameraActive(gameObject, true);
		}

		// Back-button state 1 for the main slot, 0 for any other.
		backButtonState.SetState(slot.isMain ? 1 : 0);

		if(slot.isActive) {
			nameText.text = slot.name;

			// The item list is built by calling OnCategoryChangeEnd directly with targetIndex
			// below, not left to the scroll events.
			categoryScroll.SetIndex(slot.info.selectedCategory);

			// Category indices are cast to Part.Position, so the category order must match it:
			// CellOptimizeLoadout and SetPart show parts index 0 left arm, 1 right arm, 2 head, 3
			// torso, 4 legs.
			previewImage.cameraInstance.SetState((Part.Position)categoryScroll.targetIndex);

			OnCategoryChangeEnd(categoryScroll.targetIndex);

			previewImage.model.SetAllParts(slot.info.parts);
			// Arm weapons that have a PullUp clip are posed at its end (time 1), others at the
			// start of Idle; SetPart repeats this for a single arm.
			if(previewImage.model.GetPart(Part.Position.LeftArm).weapon.anim.GetClip("PullUp")) {
				previewImage.model.GetPart(Part.Position.LeftArm).weapon.SampleAnimation("PullUp", 1f);
				previewImage.model.GetPart(Part.Position.RightArm).weapon.SampleAnimation("PullUp", 1f);
			} else {
				previewImage.model.GetPart(Part.Position.LeftArm).weapon.SampleAnimation("Idle", 0f);
				previewImage.model.GetPart(Part.Position.RightArm).weapon.SampleAnimation("Idle", 0f);
			}

			tutorialShown = false;
			// Stick hints show only for joystick input, the item arrow icons only for keyboard and
			// mouse.
			leftStickImageBackground.enabled = slot.inputSourceType == InputSourceType.Joystick;
			leftStickImage.SetActive(slot.inputSourceType == InputSourceType.Joystick);
			nextItemButton.icon.enabled = slot.inputSourceType == InputSourceType.KeyboardAndMouse;
			prevItemButton.icon.enabled = slot.inputSourceType == InputSourceType.KeyboardAndMouse;
		}
	}

	protected override void OnHide() {
		if(previewImage.cameraInstance != null) {
			previewImage.cameraInstance.SetCameraActive(gameObject, false);
		}

		playerPage.notEnoughFuelText.Reset();
		playerPage.lockedPartPrompt.Reset();
	}

	public UIButton abilityMenuButton;
	public UIButton codexMenuButton;
	public UIButton leaveButton;
	public UIButton prevCategoryButton;
	public UIButton nextCategoryButton;
	public UIButton confirmLeaveButton;
	public UIButton cancelLeaveButton;

	public Image leftStickImageBackground;
	public GameObject leftStickImage;

	public UIButton nextItemButton;
	public UIButton prevItemButton;

	protected override void OnUpdate() {
		if(slot.isActive) {
			if(!tutorialShown) {
				tutorialShown = true;
				// The flag is saved the first time, so IntroLoadout opens by itself only once
				// across sessions; returning skips the rest of this frame.
				if(!Settings.current.loadoutIntro) {
					Settings.current.loadoutIntro = true;
					Settings.current.Save();
					root.Show("IntroLoadout");
					return;
				}
			}

			if(input.GetButtonDown(RewiredInputActions.MENU_START)) {
				root.Show("IntroLoadout");
				return;
			}

			if(!leaving) {
				float rotation = input.GetAxis(RewiredInputActions.MENU_ROTATE);
				// Axis dead zone of 0.2; the turn is rotation times unscaled delta times 100, so
				// holding the axis at 1 for half a second passes 50 in total to Turn.
				if(Mathf.Abs(rotation) > 0.2f) {
					previewImage.cameraInstance.Turn(rotation * Time.unscaledDeltaTime * 100f);
				}

				// Each gauge shows the reserved fuel share and switches to the too-high colour
				// when reserved fuel exceeds the fuel in the save.
				for(int i = 0; i < fuelConsumptionGauges.Length; i++) {
					fuelConsumptionGauges[i].fillAmount = FuelManager.GetConsumptionShare(slot.info.reservedFuel);
					fuelConsumptionGauges[i].color = slot.info.reservedFuel > Session.current.save.fuel ? fuelConsumptionTooHighColor : fuelConsumptionOKColor;
				}
			}
		}
	}

	private void NextItem(UIButton button) {
		// Ignored while leaving, while ready, or while the category is still scrolling, so items
		// never change while itemArray is being rebuilt.
		if(leaving || playerPage.readyState || categoryScroll.changing)
			return;
		itemScroll.Next();
		MenuSounds.Play(MenuSounds.Event.ItemChanged);
	}

	private void PrevItem(UIButton button) {
		if(leaving || playerPage.readyState || categoryScroll.changing)
			return;
		itemScroll.Prev();
		MenuSounds.Play(MenuSounds.Event.ItemChanged);
	}

	/// <summary>
	/// Brings the loadout within the save's fuel by changing parts in a fixed order: head removed,
	/// torso to Skeletal, legs to HeavyBoots, then left and right arm to Speargun. Positions
	/// already holding that part are skipped, and after each change it stops once reserved fuel is
	/// no more than the fuel available. setList true makes SetPart recompute reservedFuel before
	/// each check. If the last step still leaves too much, it ends there.
	/// </summary>
	public void CellOptimizeLoadout() {
		if(slot.info.reservedFuel <= Session.current.save.fuel)
			return;

		if(slot.info.parts[2] != -1) {
			SetPart(Part.Position.Head, -1, true);
			if(slot.info.reservedFuel <= Session.current.save.fuel)
				return;
		}

		if(slot.info.parts[3] != PartDatabase.GetIndex("Skeletal")) {
			SetPart(Part.Position.Torso, PartDatabase.GetIndex("Skeletal"), true);
			if(slot.info.reservedFuel <= Session.current.save.fuel)
				return;
		}

		if(slot.info.parts[4] != PartDatabase.GetIndex("HeavyBoots")) {
			SetPart(Part.Position.Legs, PartDatabase.GetIndex("HeavyBoots"), true);
			if(slot.info.reservedFuel <= Session.current.save.fuel)
				return;
		}

		if(slot.info.parts[0] != PartDatabase.GetIndex("Speargun")) {
			SetPart(Part.Position.LeftArm, PartDatabase.GetIndex("Speargun"), true);
			if(slot.info.reservedFuel <= Session.current.save.fuel)
				return;
		}

		if(slot.info.parts[1] != PartDatabase.GetIndex("Speargun") ) {
			SetPart(Part.Position.RightArm, PartDatabase.GetIndex("Speargun"), true);
			if(slot.info.reservedFuel <= Session.current.save.fuel)
				return;
		}
	}

	/// <summary>
	/// The camera fade starts as soon as scrolling begins; the item list waits for
	/// OnCategoryChangeEnd.
	/// </summary>
	private void OnCategoryChangeBegin(int index) {
		previewImage.cameraInstance.FadeState((Part.Position)index);
	}

	/// <summary>
	/// Parallel to itemScroll.items: entry i is the ItemInfo shown as item i, or null for the None
	/// entry.
	/// </summary>
	private List<ItemInfo> itemArray = new List<ItemInfo>();

	private void OnCategoryChangeEnd(int index) {
		// Stored so OnShow can reopen at this category.
		slot.info.selectedCategory = index;

		itemScroll.items.Clear();
		itemArray.Clear();

		// Only the head category (index 2) gets a leading null None entry, e.g. [None, partA,
		// partB], so head is the one position this list can empty.
		if(index == 2)
			itemArray.Add(null);

		// With showLockedParts, locked but visible parts are listed as well and given item state
		// 1.
		itemArray.AddRange(PartDatabase.GetArray(Part.GetType((Part.Position)index), showLockedParts ? Part.Filter.VisibleOnly : Part.Filter.UnlockedOnly));

		// Stays 0 when the equipped part is not among the listed entries.
		int selectedItemIndex = 0;
		for(int i = 0; i < itemArray.Count; i++) {
			ItemInfo itemInfo = itemArray[i];
			
			if(itemInfo != null) {
				itemScroll.items.Add(new TabScrollItemData() { title = itemInfo.displayName, stateIndex = itemInfo.isUnlocked ? 0 : 1 });
				if(slot.info.parts[index] == itemInfo.index) {
					selectedItemIndex = i;
				}
			} else {
				itemScroll.items.Add(new TabScrollItemData() { title = "None", stateIndex = 0 });
				if(slot.info.parts[index] == -1) {
					selectedItemIndex = i;
				}
			}
		}

		itemScroll.SetIndex(selectedItemIndex);
		UpdateInfo(itemArray[selectedItemIndex]);
	}

	public void OnItemChangeBegin(int index) {
		// Equips on change begin with setList false, since the scroll already sits at this index;
		// UpdateInfo then refreshes the panel and fuel total.
		SetPart((Part.Position)categoryScroll.targetIndex, itemArray[index] == null ? -1 : itemArray[index].index, false);
		UpdateInfo(itemArray[index]);
	}

	/// <summary>
	/// Applied over a previewed part whose item is not unlocked; null is passed for unlocked ones.
	/// </summary>
	public Material lockedPartMaterial;

	/// <summary>
	/// Writes index (-1 for none) into slot.info.parts and onto the model in one assignment,
	/// reposes arm weapons and marks locked parts. With setList true it also recomputes fuel and,
	/// if this position's category is on screen, moves the item scroll to the matching entry and
	/// refreshes the panel.
	/// </summary>
	public void SetPart(Part.Position partPos, int index, bool setList = false) {
		previewImage.model.SetPart(partPos, slot.info.parts[(int)partPos] = index);
		Part part = previewImage.model.GetPart(partPos);
		if(partPos == Part.Position.LeftArm || partPos == Part.Position.RightArm) {
			if(previewImage.model.GetPart(partPos).weapon.anim.GetClip("PullUp")) {
				previewImage.model.GetPart(partPos).weapon.SampleAnimation("PullUp", 1f);
			} else {
				previewImage.model.GetPart(partPos).weapon.SampleAnimation("Idle", 0f);
			}
		}

		// Skips the material override when GetPart returns no part.
		if(part != null) {
			part.OverrideMaterial(!part.itemInfo.isUnlocked ? lockedPartMaterial : null);
		}

		if(setList) {
			slot.info.UpdateFuelConsumption();
			UpdateFuelText();
			if(categoryScroll.targetIndex == (int)partPos) {
				for(int i = 0; i < itemArray.Count; i++) {
					// && binds tighter than ||: this matches a non-null item with this index, or
					// the null None entry when index is -1.
					if(itemArray[i] != null && itemArray[i].index == index || index == -1 && itemArray[i] == null) {
						itemScroll.SetIndex(i);
						UpdateInfo(itemArray[i]);
						break;
					}
				}
			}
		}
	}

	public void OnItemChangeEnd(int index) {

	}

	private void UpdateInfo(ItemInfo itemInfo) {
		// Null stands for None: arm categories (0 and 1) get an empty WeaponInfo, others a
		// PartInfo with every multiplier at 1, so no stat counts as changed.
		if(itemInfo == null) {
			if(categoryScroll.targetIndex < 2) {
				itemInfo = new WeaponInfo();
			} else {
				itemInfo = new PartInfo() { name = "None", health = 1f, magazineSizeModifier = 1f, reloadSpeedModifier = 1f, speed = 1f, toughness = 1f };
			}
		}

		if(cellCostText) {
			cellCostText.text = itemInfo.fuelConsumption.ToString();
		}

		string description = "";
		// Weapons show cost and a free-text description; parts show label and value columns built
		// in the shared buffers.
		if(itemInfo is WeaponInfo) {
			description += "Cost: " + itemInfo.fuelConsumption + "  <color=#0000>$</color>\n";
			description += ((WeaponInfo)itemInfo).description;
			infoText.gameObject.SetActive(true);
			partInfoLabels.gameObject.SetActive(false);
			partInfoValues.gameObject.SetActive(false);
			infoText.text = description;
		} else {
			PartInfo partInfo = (PartInfo)itemInfo;
			// The buffers are static, so every page shares them; they are created on first use and
			// cleared before each fill.
			if(labelBuffer == null) {
				labelBuffer = new List<string>(5);
				valueBuffer = new List<string>(5);
			}
			labelBuffer.Clear();
			valueBuffer.Clear();
			labelBuffer.Add("Cost");
			valueBuffer.Add(itemInfo.fuelConsumption + "  <color=#0000>$</color>");
			// Total is the model's current multiplier and value is the item's own modifier; e.g.
			// speed 1.5 shows +50% in green, 0.75 shows -25% in red.
			AddStatLine("Speed", previewImage.model.GetStatMultiplier(Stat.Speed), partInfo.speed, true);
			AddStatLine("Health", previewImage.model.GetStatMultiplier(Stat.Health), partInfo.health, true);
			AddStatLine("Magazine size", previewImage.model.GetStatMultiplier(Stat.MagazineSize), partInfo.magazineSizeModifier, true);
			AddStatLine("Reload speed", previewImage.model.GetStatMultiplier(Stat.ReloadSpeed), partInfo.reloadSpeedModifier, true);
			infoText.gameObject.SetActive(false);
			partInfoLabels.gameObject.SetActive(true);
			partInfoValues.gameObject.SetActive(true);
			partInfoLabels.text = string.Join("\n", labelBuffer);
			partInfoValues.text = string.Join("\n", valueBuffer);
		}

		string requirements = null;

		if(requirements != null) {
			requirementsGameObject.SetActive(true);
			requirementsText.text = requirements;
		} else {
			requirementsGameObject.SetActive(false);
		}

		// Recomputed here as well so the fuel readout follows every item change.
		slot.info.UpdateFuelConsumption();
		UpdateFuelText();
	}

	private void UpdateFuelText() {
		// Reserved fuel is formatted with "0" and, with showTotalFuel, followed by the save's
		// fuel, e.g. 7/10.
		if(fuelConsumptionText) {
			if(showTotalFuel) {
				fuelConsumptionText.text = slot.info.reservedFuel.ToString("0") + "/" + Session.current.save.fuel.ToString("0") + " <color=#0000>$</color>";
			} else {
				fuelConsumptionText.text = slot.info.reservedFuel.ToString("0") + " <color=#0000>$</color>";
			}
		}
	}

	private void AddStatLine(string name, float total, float value, bool percentage = true) {
		// For percentage stats 1 is neutral, for flat stats 0; a neutral stat is skipped only when
		// showOnlyChangedStats is set.
		bool costsFuel = percentage ? value != 1f : value != 0f;

		if(!showOnlyChangedStats || costsFuel) {
			labelBuffer.Add(name);
			valueBuffer.Add(GetStatLine(total, value, percentage));
		}
	}

	private string GetStatLine(float total, float value, bool percentage = true) {
		bool costsFuel = percentage ? value != 1f : value != 0f;

		// The total is shown only when showOnlyChangedStats is off, with the change appended in
		// brackets if it is not neutral.
		if(!showOnlyChangedStats) {
			return StatText(total, percentage) + (costsFuel ? " (" + StatChangeText(value, percentage) + ")" : "");
		} else {
			return StatChangeText(value, percentage);
		}
	}

	private string StatText(float value, bool percentage = true) {
		if(!percentage)
			return value.ToString();
		// Cast truncates toward zero, e.g. 1.25 gives 125%.
		return ((int)(value * 100f)) + "%";
	}

	/// <summary>
	/// Percentage values are shown as their distance from 1, flat values as they are; below neutral
	/// is red and above is green unless invertColors swaps them, and exactly neutral gives
	/// uncoloured 0% or 0.
	/// </summary>
	private string StatChangeText(float value, bool percentage = true, bool invertColors = false, bool noPlusSign = false) {
		string negativeColor = invertColors ? "#00ff00" : "#ff0000";
		string positiveColor = invertColors ? "#ff0000" : "#00ff00";
		string plusSign = noPlusSign ? "" : "+";
		if(percentage) {
			if(value < 1)
				return "<color=" + negativeColor + ">-" + (int)((1 - value) * 100) + "%</color>";
			else if(value > 1)
				return "<color=" + positiveColor + ">" + plusSign + (int)((value - 1) * 100) + "%</color>";
			else
				return "0%";
		} else {
			if(value < 0)
				return "<color=" + negativeColor + ">" + value + "</color>";
			else if(value > 0)
				return "<color=" + positiveColor + ">" + plusSign + value + "</color>";
			else
				return "0";
		}
	}

	private static List<string> labelBuffer;
	private static List<string> valueBuffer;

	/// <summary>
	/// Closes the prompt, restores the button panel and sets Core.skipInputFrame before this
	/// player's slot is cleared.
	/// </summary>
	private void OnConfirmLeaveButtonClick(UIButton button) {
		MenuSounds.Play(MenuSounds.Event.PlayerLeaves);
		leavePrompt.SetActive(false);
		buttonPanel.SetActive(true);
		Core.skipInputFrame = true;
		PlayersManager.ClearSlot(slot.index);
	}

	private void OnCancelLeaveButtonClick(UIButton button) {
		MenuSounds.Play(MenuSounds.Event.CancelPrompt);
		leavePrompt.SetActive(false);
		buttonPanel.SetActive(true);
		Core.skipInputFrame = true;
	}

	private void OnLeaveButtonClick(UIButton button) {
		// Ignored while the no-fuel notification shows or the player is ready. The main input
		// returns to the level menu, cancelling all ready states, unless the loadout menu is
		// fading; any other player gets the confirmation prompt, which hides the button panel.
		if(!loadoutMenu.noFuelNotification.gameObject.activeSelf && !playerPage.readyState) {
			if(PlayersManager.mainInput == slot.input) {
				if(!root.GetViewByType<LoadoutMenu>().isFading) {
					loadoutMenu.CancelAllReadyStates();
					MenuSounds.Play(MenuSounds.Event.Back);
					root.Show("LevelMenu");
				}
			} else {
				MenuSounds.Play(MenuSounds.Event.OpenPrompt);
				leavePrompt.SetActive(true);
				buttonPanel.SetActive(false);
			}
		}
	}

	private void OnCodexMenuButtonClick(UIButton button) {
		// Codex and ability views open only once the page is fully visible and no leave prompt is
		// up.
		if(isFullyVisible && !leaving) {
			MenuSounds.Play(MenuSounds.Event.OpenCodex);
			parent.Show("Codex");
		}
	}

	private void OnAbilityMenuButtonClick(UIButton button) {
		if(isFullyVisible && !leaving) {
			MenuSounds.Play(MenuSounds.Event.OpenAbilities);
			parent.Show("Abilities");
			playerPage.UpdateReadyText();
		}
	}

	private void OnPrevCategoryButtonClick(UIButton button) {
		// Category changes are blocked while ready or while the item scroll is still moving,
		// mirroring the item guards.
		if(playerPage.readyState || itemScroll.changing)
			return;
		categoryScroll.Prev();
		MenuSounds.Play(MenuSounds.Event.CategoryChanged);
	}

	private void OnNextCategoryButtonClick(UIButton button) {
		if(playerPage.readyState || itemScroll.changing)
			return;
		categoryScroll.Next();
		MenuSounds.Play(MenuSounds.Event.CategoryChanged);
	}
}
