/*
 * A confirmation popup. Accept asks ShipyardUI to buy either the locked item or the ship, passing
 * the stored usage flag, and then closes.
 */
using UnityEngine;
using UI.Popup;
using Data;
using UI;
using System;
using UnityEngine.UI;
using Utils.Localization;

public class ReplacePopup : UI.Popup.Popup
{
	[SerializeField]
	private Text m_text;

	private bool m_useHard = false;

	private bool m_lockedBuy = false;


	public void SetHardUsageAndName(bool usage, string name, bool lockedBuy = false)
	{
		m_useHard = usage;
		// Adds to the current text each time, so a second call appends the name again.
		m_text.text = BehaviourSingleton<Localizer>.Instance.Convert(m_text.text) + name + "?";
		m_lockedBuy = lockedBuy;
	}

	public void Accept()
	{
		if (m_lockedBuy)
		{
			NonPersistentSingleton<ShipyardUI>.Instance.ActuallyBuyLocked();
		}
		else
		{
            NonPersistentSingleton<ShipyardUI>.Instance.ActuallyBuyShip(m_useHard, false);
		}
		Close();
	}

	public void Cancel()
	{
		Close ();
	}
}
