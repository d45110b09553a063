/*
 * Runs the ability-tree menu for one player slot. It builds a view for each ability tree and shows
 * the one picked by the tab scroll. Ability points are spent through a second click on a tree item
 * or through the upgrade button. Binding an active ability opens a popup of three bind buttons;
 * while it is open, bindAbility is set, tree navigation is off and category changes are ignored.
 * Upgrades and binds push entries onto an undo stack, and the combo flag groups them so that one
 * undo reverts a whole action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AbilityPage : MenuView
{
	/// <summary>
	/// One reversible step: Upgrade lowers the ability's tier by one and refunds a point, and Bind
	/// puts prevButton back on the ability id.
	/// </summary>
	private struct UndoEntry
	{
		public enum Type
		{
			Upgrade,
			Bind
		}

		public Type type;

		public string id;

		public Ability.Button prevButton;

		/// <summary>
		/// When true, Undo keeps popping after this entry. A group ends at the first entry pushed
		/// with combo false, which is the oldest entry of that action.
		/// </summary>
		public bool combo;
	}

	public List<AbilityTreeView> treeViews = new();

	public Text nameText;

	public TabScroll treeScroll;

	public Text abilityPointsText;

	public Text levelText;

	public AbilityInfoView infoView;

	public AbilityTreeView selectedTree;

	private AbilityInfo bindAbility;

	private bool tutorialShown;

	public UIButton loadoutMenuButton;

	public UIButton undoButton;

	public UIButton prevCategoryButton;

	public UIButton nextCategoryButton;

	public UIButton[] bindButtons;

	private const int UNDO_LIMIT = 100;

	private Stack<UndoEntry> undoStack = new();

	/// <summary>
	/// Runs once. The scene holds one tree view, so the first loop clones it for each tree beyond
	/// the first and places the clones under the same parent. treeViews[j] then lines up with
	/// abilityTrees[j] and with tab j.
	/// </summary>
	protected override void OnInitialize()
	{
		AbilityTree[] abilityTrees = Singleton<Core>.Instance.abilityDatabase.GetAbilityTrees();
		treeScroll.items.Clear();
		for (int i = 1; i < abilityTrees.Length; i++) {
			AbilityTreeView abilityTreeView = Object.Instantiate(treeViews[0]);
			abilityTreeView.transform.SetParent(treeViews[0].transform.parent, worldPositionStays: false);
			treeViews.Add(abilityTreeView);
		}
		for (int j = 0; j < abilityTrees.Length; j++) {
			treeScroll.items.Add(new TabScrollItemData {
				title = abilityTrees[j].name
			});
			treeViews[j].CreateFromTree(abilityTrees[j]);
			treeViews[j].group.OnSelectionChanged += OnSelectionChanged;
			treeViews[j].group.OnSelectionChanged += PlaySelectionSound;
			treeViews[j].gameObject.SetActive(value: false);
			treeViews[j].onAbilityClick += UpgradeAbility;
		}
		treeScroll.OnChangeEnd += OnTreeChangeEnd;
		loadoutMenuButton.onClick += OnLoadoutMenuButtonClick;
		undoButton.onClick += OnUndoButtonClick;
		prevCategoryButton.onClick += OnPrevCategoryButtonClick;
		nextCategoryButton.onClick += OnNextCategoryButtonClick;
		infoView.bindButton.GetComponent<UIButton>().onClick += OnBindButtonClick;
		infoView.upgradeButton.GetComponent<UIButton>().onClick += OnUpgradeAbilityClick;
		UIButton[] array = bindButtons;
		foreach (UIButton uIButton in array) {
			uIButton.onClick += OnBindAbilityClick;
		}
	}

	protected override void OnShow()
	{
		// Points slot.info back at this page and restores the tree tab the player last used. It
		// also rearms the first-visit tutorial check.
		if (slot.isActive) {
			slot.info.abilityPage = this;
			nameText.text = slot.name;
			abilityPointsText.text = slot.info.abilityPoints.ToString();
			levelText.text = slot.info.level.ToString();
			treeScroll.SetIndex(slot.info.selectedAbilityTree);
			OnTreeChangeEnd(treeScroll.targetIndex);
			tutorialShown = false;
		}
	}

	protected override void OnHide()
	{
	}

	public void ClearUndo()
	{
		undoStack.Clear();
		undoButton.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Called from the bind popup with the chosen slot. button2 is the chosen ability's current
	/// button. If another ability already holds the target button, the two abilities swap buttons.
	/// Its entry is pushed with combo false, and the chosen ability's entry is pushed second with
	/// combo true, so one undo pops both and restores the swap.
	/// </summary>
	private void BindAbility(Ability.Button button)
	{
		isInteractable = true;
		MenuSounds.Play(MenuSounds.Event.AbilityBound);
		Ability.Button button2 = slot.info.GetAbility(bindAbility.id).button;
		bool isCombo = false;
		foreach (Ability ability in slot.info.abilities) {
			if (ability.button == button) {
				slot.info.SetAbilityButton(ability.id, button2);
				RegisterUndo(UndoEntry.Type.Bind, ability.id, button, combo: false);
				isCombo = true;
				break;
			}
		}
		slot.info.SetAbilityButton(bindAbility.id, button);
		RegisterUndo(UndoEntry.Type.Bind, bindAbility.id, button2, isCombo);
		selectedTree.group.enabled = true;
		selectedTree.UpdateAbilities(slot.info);
		// Reads the tier again so the upgrade button can come back when the popup closes.
		// bindAbility is cleared last because BindAbility still reads it up to this point.
		infoView.Bind(visible: false, bindAbility.IsFull(slot.info.GetAbility(bindAbility.id).tier), slot.info.abilityPoints);
		bindAbility = null;
	}

	protected override void OnBGUpdate()
	{
		// Blocks navigation in every tree while the page is not interactable, as it is while the
		// bind popup is open.
		for (int i = 0; i < treeViews.Count; i++) {
			treeViews[i].group.enabled = isInteractable;
		}
	}

	protected override void OnUpdate()
	{
		// The intro shows only the first time in settings; tutorialShown limits the check to the
		// first update after each show.
		if (!tutorialShown) {
			tutorialShown = true;
			if (!Settings.current.abilityIntro) {
				Settings.current.abilityIntro = true;
				Settings.current.Save();
				root.Show("IntroAbilities");
				return;
			}
		}
		if (input.GetButtonDown(RewiredActions.Help)) {
			root.Show("IntroAbilities");
			return;
		}
		if (bindAbility == null) {
			// With no points left and no unlock-all mode, Continue goes back to the loadout menu.
			// While the bind popup is open, Continue does nothing here.
			if (slot.info.abilityPoints <= 0 && input.GetButtonDown(RewiredActions.Continue) && !Core.unlockAllAbilities) {
				MenuSounds.Play(MenuSounds.Event.Back);
				parent.Show("Loadout");
			}
			else if (Core.unlockAllAbilities && input.GetButtonDown(RewiredActions.Continue) && !infoView.selectButton.activeSelf && !infoView.upgradeButton.activeSelf) {
				infoView.selectButton.GetComponent<UIButton>().Click();
			}
		}
		// The undo button is kept in step with the stack every frame, including after Undo empties
		// it.
		undoButton.gameObject.SetActive(undoStack.Count > 0);
	}

	/// <summary>
	/// Spends a point on the clicked ability. It returns early when points are gone (unless
	/// unlock-all), when the cell is locked, or when the tier is already full. The Upgrade entry is
	/// pushed first with combo false, so it ends the undo group of any auto-bind entries pushed
	/// after it.
	/// </summary>
	private void UpgradeAbility(AbilityItemView item)
	{
		if (slot.info.abilityPoints <= 0 && !Core.unlockAllAbilities) {
			return;
		}
		Ability ability = slot.info.GetAbility(item.ability.id);
		if (item.locked || (ability != null && item.ability.IsFull(ability.tier))) {
			return;
		}
		MenuSounds.Play(MenuSounds.Event.AbilityUpgrade);
		bool isNewAbility = ability == null;
		slot.info.UpgradeAbility(item.ability.id);
		RegisterUndo(UndoEntry.Type.Upgrade, item.ability.id);
		slot.info.abilityPoints--;
		// Gives a newly learned active ability the first free of buttons One to Three. Each time a
		// taken button is found, the scan restarts with the next button. Example: One and Two are
		// taken, so button moves to Two, then Three, and a full pass finds Three free. If all
		// three are taken, the first ability in the list that has a button loses it, and the new
		// ability takes that button.
		if (isNewAbility && item.ability.isActive) {
			Ability.Button button = Ability.Button.One;
			for (int i = 0; i < slot.info.abilities.Count; i++) {
				if (button > Ability.Button.Three) {
					if (slot.info.abilities[i].button != Ability.Button.None) {
						button = slot.info.abilities[i].button;
						slot.info.SetAbilityButton(slot.info.abilities[i].id, Ability.Button.None);
						RegisterUndo(UndoEntry.Type.Bind, slot.info.abilities[i].id, button, combo: true);
						break;
					}
				}
				else if (slot.info.abilities[i].button == button) {
					button++;
					i = -1;
				}
			}
			if (button != Ability.Button.None) {
				slot.info.SetAbilityButton(item.ability.id, button);
				RegisterUndo(UndoEntry.Type.Bind, item.ability.id, Ability.Button.None, combo: true);
			}
		}
		abilityPointsText.text = slot.info.abilityPoints.ToString();
		selectedTree.UpdateAbilities(slot.info);
		// GetAbility is read again because the upgrade changed the tier.
		infoView.SetAbilityInfo(item.ability, slot.info.GetAbility(item.ability.id).tier, item.locked, slot.info.abilityPoints);
	}

	/// <summary>
	/// Shows only the chosen tree and stores the index in slot.info. The previous tree's prevInput
	/// is passed on so that held input does not carry over as a fresh press. A saved ability index
	/// is applied only if this tree has that many nodes, and it is applied without an event because
	/// OnSelectionChanged is called directly just after.
	/// </summary>
	private void OnTreeChangeEnd(int index)
	{
		slot.info.selectedAbilityTree = index;
		for (int i = 0; i < treeViews.Count; i++) {
			treeViews[i].gameObject.SetActive(index == i);
			if (index == i) {
				if (null != selectedTree) {
					treeViews[i].group.prevInput = selectedTree.group.prevInput;
				}
				selectedTree = treeViews[i];
			}
		}
		if (slot.info.selectedAbility < selectedTree.group.nodes.Count) {
			selectedTree.group.Select(slot.info.selectedAbility, sendEvent: false);
		}
		OnSelectionChanged();
	}

	private void OnSelectionChanged()
	{
		slot.info.selectedAbility = selectedTree.group.selectedIndex;
		selectedTree.UpdateAbilities(slot.info);
		AbilityInfo cachedAbility = selectedTree.selectedAbilityView.ability;
		Ability ability = slot.info.GetAbility(cachedAbility.id);
		// An unlearned ability has no Ability entry and is shown as tier -1.
		infoView.SetAbilityInfo(cachedAbility, (ability != null) ? ability.tier : (-1), selectedTree.selectedAbilityView.locked, slot.info.abilityPoints);
		// The cursor uses the same state numbers as the cell sprites: 0 for passive, 1 for the
		// rest.
		selectedTree.group.cursor.GetComponent<GraphicState>().SetState(cachedAbility.isPassive ? 0 : 1);
	}

	private void PlaySelectionSound()
	{
		MenuSounds.Play(MenuSounds.Event.ChangeAbility);
	}

	private void RegisterUndo(UndoEntry.Type type, string id, Ability.Button prevButton = Ability.Button.None, bool combo = false)
	{
		// Once the stack holds 100 entries, new entries are dropped and the oldest ones stay.
		// Actions after that point cannot be undone.
		if (undoStack.Count < UNDO_LIMIT) {
			undoStack.Push(new UndoEntry {
				type = type,
				id = id,
				prevButton = prevButton,
				combo = combo
			});
		}
	}

	/// <summary>
	/// Pops entries until one without combo has been applied, so a whole upgrade or swap is
	/// reverted at once. Undoing an upgrade lowers the tier by one, sets the button to None and
	/// refunds the point. The info view and tree are redrawn afterwards.
	/// </summary>
	private void Undo()
	{
		while (undoStack.Count > 0) {
			UndoEntry undoEntry = undoStack.Pop();
			switch (undoEntry.type) {
			case UndoEntry.Type.Upgrade:
				slot.info.SetAbility(undoEntry.id, slot.info.GetAbility(undoEntry.id).tier - 1, Ability.Button.None);
				slot.info.abilityPoints++;
				break;
			case UndoEntry.Type.Bind:
				slot.info.SetAbilityButton(undoEntry.id, undoEntry.prevButton);
				break;
			}
			if (!undoEntry.combo) {
				break;
			}
		}
		MenuSounds.Play(MenuSounds.Event.UndoAbility);
		abilityPointsText.text = slot.info.abilityPoints.ToString();
		AbilityInfo cachedAbility = selectedTree.selectedAbilityView.ability;
		Ability ability = slot.info.GetAbility(cachedAbility.id);
		infoView.SetAbilityInfo(cachedAbility, (ability != null) ? ability.tier : (-1), selectedTree.selectedAbilityView.locked, slot.info.abilityPoints);
		selectedTree.UpdateAbilities(slot.info);
	}

	private void OnLoadoutMenuButtonClick(UIButton button)
	{
		MenuSounds.Play(MenuSounds.Event.Back);
		parent.Show("Loadout");
	}

	private void OnUndoButtonClick(UIButton button)
	{
		if (undoStack.Count > 0) {
			Undo();
		}
	}

	private void OnPrevCategoryButtonClick(UIButton button)
	{
		// Category changes are ignored while the bind popup is open.
		if (bindAbility == null) {
			treeScroll.Prev();
			MenuSounds.Play(MenuSounds.Event.CategoryChanged);
		}
	}

	private void OnNextCategoryButtonClick(UIButton button)
	{
		if (bindAbility == null) {
			treeScroll.Next();
			MenuSounds.Play(MenuSounds.Event.CategoryChanged);
		}
	}

	private void OnUpgradeAbilityClick(UIButton button)
	{
		// Clicks are ignored while the tree tabs are still scrolling, because selectedTree may not
		// yet match the visible tree.
		if (!treeScroll.changing) {
			AbilityItemView selectedAbilityView = selectedTree.selectedAbilityView;
			UpgradeAbility(selectedAbilityView);
		}
	}

	private void OnBindButtonClick(UIButton button)
	{
		if (!treeScroll.changing) {
			AbilityItemView selectedAbilityView = selectedTree.selectedAbilityView;
			// Only learned active abilities can be bound. Each bind button is labelled with the
			// ability that now holds slot i, or a placeholder if none does. This relies on button
			// i matching the enum value i.
			if (selectedAbilityView.ability.isActive && slot.info.GetAbility(selectedAbilityView.ability.id) != null) {
				MenuSounds.Play(MenuSounds.Event.AbilityBind);
				selectedTree.group.enabled = false;
				bindAbility = selectedAbilityView.ability;
				isInteractable = false;
				infoView.Bind(visible: true, selectedAbilityView.ability.IsFull(slot.info.GetAbility(selectedAbilityView.ability.id).tier), slot.info.abilityPoints);
				for (int i = 0; i < bindButtons.Length; i++) {
					Ability ability = slot.info.GetAbility((Ability.Button)i);
					bindButtons[i].textElement.text = ((ability == null) ? "[EMPTY]" : ability.displayName);
				}
			}
		}
	}

	private void OnBindAbilityClick(UIButton button)
	{
		// The popup buttons' ids "0" to "2" map to buttons One to Three. Any other id is ignored.
		if (button.id == "0") {
			BindAbility(Ability.Button.One);
		}
		else if (button.id == "1") {
			BindAbility(Ability.Button.Two);
		}
		else if (button.id == "2") {
			BindAbility(Ability.Button.Three);
		}
	}
}
