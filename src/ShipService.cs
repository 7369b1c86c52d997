using System;
using UI;
using UI.Popup;

/// <summary>
/// What a ship given to the player (a trial, an offer, a friend's gift) would do to the shipyard slot on show.
/// </summary>
public enum CheckSlotResult
{
	/// <summary>The slot is open and empty: the ship goes there.</summary>
	Free,
	/// <summary>The slot holds a ship that the new one would replace, once the player agrees.</summary>
	Replaceable,
	/// <summary>The slot's ship is in the repair dock and can't be replaced until it is out.</summary>
	NonReplaceable,
	/// <summary>The slot holds a trial ship, which the player can still buy or give back.</summary>
	Obtainable,
	/// <summary>The slot is not open yet.</summary>
	Locked
}

/// <summary>
/// Decides whether a ship given to the player may take the shipyard slot on show, and asks or tells the player.
/// </summary>
public class ShipService
{
	private readonly Shipyard _shipyard;

	public ShipService(Shipyard shipyard)
	{
		_shipyard = shipyard;
	}

	public CheckSlotResult CheckCurrentSlot()
	{
		var shipyardUi = NonPersistentSingleton<ShipyardUI>.Instance;
		var slot = shipyardUi != null ? shipyardUi.CurrentSlot : _shipyard.CurrentActiveSlot;
		if (slot >= _shipyard.SlotsOpen)
		{
			return CheckSlotResult.Locked;
		}

		var slotData = _shipyard.GetSlotData(slot);
		if (slotData == null || string.IsNullOrEmpty(slotData.main))
		{
			return CheckSlotResult.Free;
		}

		if (slotData.IsTrial)
		{
			return CheckSlotResult.Obtainable;
		}

		return _shipyard.GetTimeToRepair(slot) > 0 ? CheckSlotResult.NonReplaceable : CheckSlotResult.Replaceable;
	}

	public void ShowReplacePopup(Action onConfirm)
	{
		BehaviourSingleton<PopupManager>.Instance.ShowYesNoPopup("%REPLACE_SHIP_TITLE%", "%REPLACE_SHIP%", "%YES%", "%NO%",
			onConfirm, null);
	}

	public void ShowNonReplaceablePopup()
	{
		BehaviourSingleton<PopupManager>.Instance.ShowOkPopup("%NOTICE%", "%SHIP_NOT_REPLACEABLE%", "%OK%", null);
	}

	public void ShowLockedSlotPopup()
	{
		BehaviourSingleton<PopupManager>.Instance.ShowOkPopup("%NOTICE%", "%SLOT_LOCKED%", "%OK%", null);
	}
}
