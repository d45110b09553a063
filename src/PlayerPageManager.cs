/*
 * A player's panel in the menu that switches between the join, ability and loadout subpages and
 * manages the ready toggle. Subpages are looked up lazily and cached. Readying checks every
 * equipped part for a lock and reserves the loadout's fuel from the shared pool, while unreadying
 * returns that fuel. OnReadyStateChanged notifies listeners after each successful toggle, and slot
 * changes from PlayersManager reset the page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerPageManager : MenuView
{
	private MenuView abilityPage_;

	private LoadoutPage loadoutPage_;

	private MenuView joinPage_;

	public Text playerNameText;

	public NotEnoughFuelPrompt notEnoughFuelText;

	public NotEnoughFuelPrompt lockedPartPrompt;

	public Text fuelLeftText;

	public bool readyState;

	public Action OnReadyStateChanged;

	private int index;

	private MenuView abilityPage
	{
		get
		{
			if (null == abilityPage_)
			{
				abilityPage_ = this.GetViewByType<AbilityPage>();
			}
			return abilityPage_;
		}
	}

	private LoadoutPage loadoutPage
	{
		get
		{
			if (null == loadoutPage_)
			{
				loadoutPage_ = this.GetViewByType<LoadoutPage>();
			}
			return loadoutPage_;
		}
	}

	private MenuView joinPage
	{
		get
		{
			if (null == joinPage_)
			{
				joinPage_ = GetViewByName("Join");
			}
			return joinPage_;
		}
	}

	public UIButton readyButton;

	protected override void OnInitialize()
	{
		readyButton.gameObject.SetActive(value: false);
		readyButton.onClick += OnReadyButtonClick;
	}

	protected override void OnShow()
	{
		// An active slot opens on the abilities page if it has unspent points, otherwise on the
		// loadout; an inactive slot sees the join page.
		if (slot.isActive)
		{
			if (slot.info.abilityPoints > 0)
			{
				Show("Abilities", instant: true);
			}
			else
			{
				Show("Loadout", instant: true);
			}
			UpdateReadyText();
		}
		else
		{
			Show("Join", instant: true);
			UpdateReadyText();
		}
	}

	protected override void OnHide()
	{
	}

	private void OnEnable()
	{
		PlayersManager.onPlayerSlotChanged += OnPlayerSlotChanged;
	}

	private void OnDisable()
	{
		PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
	}

	private void OnPlayerSlotChanged(PlayerSlot playerSlot)
	{
		if (slot == playerSlot)
		{
			UpdatePlayer();
		}
	}

	protected override void OnUpdate()
	{
		// The ready button is hidden on the join and ability pages and while the loadout page is
		// leaving.
		readyButton.gameObject.SetActive(!joinPage.isVisible && !abilityPage.isVisible && !loadoutPage.leaving);
		playerNameText.gameObject.SetActive(!joinPage.isVisible);
		if (!Core.skipInputFrame)
		{
			_ = slot.isActive;
		}
	}

	public void UpdateReadyText()
	{
		// Syncs the button to readyState instantly, and hides the loadout buttons while the player
		// is ready.
		if (readyState)
		{
			readyButton.Select(UIButton.SelectedWith.Script, instant: true);
		}
		else
		{
			readyButton.Deselect(true);
		}
		loadoutPage.buttonPanel.SetActive(!readyState);
	}

	public void UpdatePlayer()
	{
		if (slot.isActive)
		{
			Show("Loadout", instant: true);
			UpdateReadyText();
		}
		else
		{
			Show("Join", instant: true);
			UpdateReadyText();
		}
	}

	public void SetToIndex(int index)
	{
		this.index = index;
		Menu.SetViewToIndex((RectTransform)base.transform, index);
	}

	private void OnReadyButtonClick(UIButton button)
	{
		if (loadoutPage.leaving)
		{
			return;
		}
		// Checks the five part slots, where -1 means empty. Slots 0 and 1 pass true to the
		// database lookup.
		for (int i = 0; i < 5; i++)
		{
			if (slot.info.parts[i] == -1)
			{
				continue;
			}
			ItemInfo byIndex = PartDatabase.GetByIndex(slot.info.parts[i], i < 2);
			if (byIndex != null && !byIndex.isUnlocked)
			{
				// If the category view shows a part that is unlocked, or an empty slot, it scrolls
				// to the locked slot. For example, a view on slot 3 holding an unlocked part with
				// slot 1 locked moves to slot 1.
				byIndex = PartDatabase.GetByIndex(slot.info.parts[loadoutPage.categoryScroll.targetIndex], loadoutPage.categoryScroll.targetIndex < 2);
				if (byIndex == null || byIndex.isUnlocked)
				{
					loadoutPage.categoryScroll.targetIndex = i;
				}
				lockedPartPrompt.PlayAnimation(0.5f, 0.1f, 2f);
				MenuSounds.Play(MenuSounds.Event.LockedPart);
				return;
			}
		}
		slot.info.UpdateFuelConsumption();
		float reservedFuel = slot.info.reservedFuel;
		Debug.Log("Player " + (index + 1) + " fuel consumption = " + reservedFuel);
		// Unreadying returns the reserved fuel to the pool.
		if (readyState)
		{
			FuelManager.AddFuel(reservedFuel, false);
			readyState = false;
		}
		else
		{
			readyState = true;
			// If the pool cannot cover the reservation, the toggle is reverted, a prompt plays and
			// the loadout is optimized; no event fires.
			if (!FuelManager.ConsumeFuel(reservedFuel))
			{
				notEnoughFuelText.PlayAnimation(0.5f, 0.1f, 2f);
				MenuSounds.Play(MenuSounds.Event.NotEnoughCells);
				readyState = false;
				loadoutPage.CellOptimizeLoadout();
				return;
			}
		}
		MenuSounds.Play(readyState ? MenuSounds.Event.Ready : MenuSounds.Event.NotReady);
		if (readyState)
		{
			readyButton.Select(UIButton.SelectedWith.Action, instant: false);
		}
		else
		{
			readyButton.Deselect(false);
		}
		loadoutPage.buttonPanel.SetActive(!readyState);
		if (OnReadyStateChanged != null)
		{
			OnReadyStateChanged();
		}
	}
}
