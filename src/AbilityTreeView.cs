/*
 * Builds and draws one ability tree as a grid of AbilityItemView cells with one row per tree row.
 * It also manages a hover cursor and markers that show which button each learned ability is bound
 * to. CreateFromTree must run before UpdateAbilities, because it sets tree and items and makes the
 * NodeGroup collect the new cells. Clicks go through the NodeGroup: the first click selects a cell
 * and a second click raises onAbilityClick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilityTreeView : MonoBehaviour
{
	public AbilityItemView template;

	public NodeGroup group;

	public RectTransform[] buttons;

	private List<AbilityItemView> items = new();

	private AbilityTree tree;

	public float contentMargin = 5f;

	public Vector2 itemSpacing = new(5f, 5f);

	public RectTransform content;

	public RectTransform hoverCursor;

	public Action<AbilityItemView> onAbilityClick;

	public AbilityItemView selectedAbilityView => group.selectedNode.GetComponent<AbilityItemView>();

	/// <summary>
	/// Each cell is the template's size plus itemSpacing on both sides, and the content area fits
	/// the widest row plus contentMargin on each edge. Each row is centred on x = 0, and the rows
	/// are stacked from the top. Example with 60x60 cells: a 3-item row lands at x = -60, 0 and 60.
	/// With 2 rows, row 0 sits at y = 30 and row 1 at y = -30.
	/// </summary>
	public void CreateFromTree(AbilityTree tree)
	{
		this.tree = tree;
		template.gameObject.SetActive(value: false);
		items.Clear();
		int widestRowCount = 0;
		foreach (List<AbilityInfo> row in tree.rows) {
			widestRowCount = Mathf.Max(widestRowCount, row.Count);
		}
		Rect rect = template.GetComponent<RectTransform>().rect;
		rect.width += itemSpacing.x * 2f;
		rect.height += itemSpacing.y * 2f;
		content.sizeDelta = new Vector2((float)widestRowCount * rect.width + contentMargin * 2f, (float)tree.rows.Count * rect.height + contentMargin * 2f);
		for (int i = 0; i < tree.rows.Count; i++) {
			for (int j = 0; j < tree.rows[i].Count; j++) {
				AbilityItemView abilityItemView = UnityEngine.Object.Instantiate(template);
				items.Add(abilityItemView);
				abilityItemView.transform.SetParent(content, worldPositionStays: false);
				abilityItemView.gameObject.SetActive(value: true);
				abilityItemView.SetAbility(tree.rows[i][j]);
				abilityItemView.GetComponent<UIButton>().onSelect += OnAbilitySelect;
				abilityItemView.GetComponent<UIButton>().onClick += OnAbilityClick;
				abilityItemView.GetComponent<RectTransform>().localPosition = new Vector3((float)(-tree.rows[i].Count) * rect.width * 0.5f + (float)(j)*rect.width + rect.width * 0.5f, (float)tree.rows.Count * rect.height * 0.5f - (float)(i)*rect.height - rect.height * 0.5f, 0f);
			}
		}
		// CollectNodes runs after the cells exist, so the group can navigate them.
		group = GetComponent<NodeGroup>();
		group.CollectNodes();
	}

	private void OnDisable()
	{
		if ((bool)hoverCursor) {
			hoverCursor.gameObject.SetActive(value: false);
		}
	}

	private void Update()
	{
		if (!hoverCursor) {
			return;
		}
		// The cursor is hidden each frame and shown again only over a hovered cell. The button
		// markers are moved to the end of the draw order, and the cursor is placed at childCount -
		// 4. With three markers sharing the cursor's parent, that is just below them.
		hoverCursor.gameObject.SetActive(value: false);
		foreach (AbilityItemView item in items) {
			if (!item.GetComponent<UIButton>().isHovered) {
				continue;
			}
			RectTransform[] array = buttons;
			foreach (RectTransform obj in array) {
				obj.SetAsLastSibling();
			}
			int cursorSiblingIndex = hoverCursor.parent.childCount - 4;
			hoverCursor.SetSiblingIndex(cursorSiblingIndex);
			hoverCursor.gameObject.SetActive(value: true);
			hoverCursor.position = item.transform.position;
			hoverCursor.GetComponent<GraphicState>().SetState(item.ability.isActive ? 1 : 0, instant: true);
			break;
		}
	}

	private void OnAbilitySelect(UIButton button)
	{
	}

	/// <summary>
	/// A click on a cell that is not selected only selects it. Clicking the selected cell again
	/// sends it to onAbilityClick.
	/// </summary>
	private void OnAbilityClick(UIButton button)
	{
		NodeItem component = button.GetComponent<NodeItem>();
		if (component == group.selectedNode) {
			onAbilityClick?.Invoke(component.GetComponent<AbilityItemView>());
		}
		else {
			group.Select(component, true);
		}
	}

	/// <summary>
	/// All markers are hidden first, then shown again for each learned ability that has a button.
	/// Each marker is placed half a cell height below its ability. A learned ability shows fill
	/// tier + 1. An unlearned one is locked when its row is past the deepest available row or no
	/// points remain, unless unlock-all is on.
	/// </summary>
	public void UpdateAbilities(PlayerInfo player)
	{
		int maxAvailableRow = tree.GetMaxAvailableRow(player);
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i].gameObject.SetActive(value: false);
		}
		foreach (AbilityItemView item in items) {
			Ability ability = player.GetAbility(item.ability.id);
			if (ability != null) {
				item.SetFill(ability.tier + 1);
				item.locked = false;
				item.ApplyColors(ability.isFull ? 1 : 1);
				if (ability.button != Ability.Button.None) {
					buttons[(int)ability.button].gameObject.SetActive(value: true);
					buttons[(int)ability.button].transform.SetAsLastSibling();
					RectTransform component = item.GetComponent<RectTransform>();
					buttons[(int)ability.button].anchoredPosition = component.anchoredPosition - new Vector2(0f, component.rect.height * 0.5f);
				}
				continue;
			}
			if ((item.ability.row > maxAvailableRow || player.abilityPoints <= 0) && !Core.unlockAllAbilities) {
				item.locked = true;
				item.ApplyColors(0);
				item.SetFill(0);
				continue;
			}
			item.locked = false;
			item.ApplyColors(1);
			item.SetFill(0);
		}
		// The tree's nodes take the items' locked state, so the arrows skip locked abilities.
		foreach (AbilityItemView item in items) {
			item.GetComponent<NodeItem>().locked = item.locked;
		}
	}
}
