/*
 * Runs a menu of four player slots: it clones the first slot into the other three, keeps them in
 * step with PlayersManager, and lets controllers join free slots while the menu updates. Slot
 * changes arrive through PlayersManager.onPlayerSlotChanged, which is subscribed only while the
 * object is enabled.
 */
using System;
using UnityEngine;

public class UIPlayerSlotManager : MenuView
{
	public UIPlayerSlot[] slots;

	public bool showOnlyMainPlayer;

	public bool allowLeaving;

	public bool isSomeoneLeaving
	{
		get
		{
			foreach (UIPlayerSlot uIPlayerSlot in slots)
			{
				if (uIPlayerSlot.leavePrompt.activeSelf)
				{
					return true;
				}
			}
			return false;
		}
	}

	protected override void OnInitialize()
	{
		// Any length becomes 4; entries 1 to 3 are then replaced by clones of entry 0, which must
		// be set.
		if (slots.Length != 4)
		{
			Array.Resize(ref slots, 4);
		}
		for (int i = 1; i < 4; i++)
		{
			slots[i] = UnityEngine.Object.Instantiate<UIPlayerSlot>(slots[0]);
			slots[i].transform.SetParent(slots[0].transform.parent, false);
			slots[i].SetToIndex(i);
		}
		for (int j = 0; j < slots.Length; j++)
		{
			children.Add(slots[j]);
			slots[j].slot = PlayersManager.GetSlot(j);
		}
		UpdateSlots();
		// Enabling then disabling runs OnEnable and OnDisable once and leaves the view hidden
		// until ShowAndUpdate.
		base.gameObject.SetActive(value: true);
		base.gameObject.SetActive(value: false);
	}

	private void OnEnable()
	{
		// Removing first keeps a re-enable from adding the handler twice.
		PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
		PlayersManager.onPlayerSlotChanged += OnPlayerSlotChanged;
	}

	private void OnDisable()
	{
		PlayersManager.onPlayerSlotChanged -= OnPlayerSlotChanged;
	}

	private void OnDestroy()
	{
		OnDisable();
	}

	private void OnPlayerSlotChanged(PlayerSlot playerSlot)
	{
		// Losing the main slot sends the menu to the title screen; the slots are still refreshed.
		if (PlayersManager.mainSlot == null)
		{
			base.parent.Show("TitleScreen", instant: true);
		}
		UpdateSlots();
	}

	protected override void OnUpdate()
	{
		// No joins in main-only mode, on a frame with Core.skipInputFrame set, or with four
		// players active.
		if (!showOnlyMainPlayer && !Core.skipInputFrame && PlayersManager.GetActivePlayerCount() < 4)
		{
			SetPlayerToNextFreeSlot(ControllerManager.DetectJoin());
		}
	}

	private void SetPlayerToNextFreeSlot(Rewired.Controller controller)
	{
		// A null controller means no join was detected this frame.
		if (controller != null)
		{
			PlayerSlot nextFreeSlot = PlayersManager.GetNextFreeSlot();
			if (nextFreeSlot == null)
			{
				Debug.Log("Max player limit already reached!");
			}
			else
			{
				MenuSounds.Play(MenuSounds.Event.PlayerJoins);
				PlayersManager.SetController(nextFreeSlot, controller);
				PlayersManager.CreatePlayerProfile(nextFreeSlot, delegate
				{
				});
			}
		}
	}

	public void ShowAndUpdate(bool show = true, bool showOnlyMainPlayer = false, bool allowLeaving = true)
	{
		this.allowLeaving = allowLeaving;
		this.showOnlyMainPlayer = showOnlyMainPlayer;
		base.gameObject.SetActive(show);
		if (isVisible)
		{
			UpdateSlots();
		}
	}

	private void UpdateSlots()
	{
		for (int i = 0; i < slots.Length; i++)
		{
			// In main-only mode only the main slot stays visible, and only visible slots are
			// refreshed.
			slots[i].gameObject.SetActive(!showOnlyMainPlayer || slots[i].slot.isMain);
			if (slots[i].gameObject.activeSelf)
			{
				slots[i].UpdateSlot();
			}
		}
	}
}
