/*
 * Trade-ship confirmation: it shows a floored hard-currency reward and puts the player's nickname
 * in place of the placeholder in its message. On Yes it opens a copy of the cleared popup, trades
 * the ship and closes.
 */
using Data;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
	public class TradeShipPopup : Popup
	{
		[SerializeField] private Text m_hardReward;
		[SerializeField] private Text m_messageText;
		[SerializeField] private Popup m_shipClearedPopup;
		[SerializeField] private string playerId = "%PLAYER%"; 

		public float rewardAmount
		{
			set
			{
				// Floors rather than rounds, e.g. 12.9 shows "12".
				m_hardReward.text = Mathf.FloorToInt(value).ToString();
			}
		}

		private void Awake()
		{
			// The placeholder is also replaced on each localize text event, not only at Start.
			EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocalizeText);
		}

		private void Start()
		{
			ReplacePlayerName();
		}

		private void OnDestroy()
		{
			EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocalizeText);
		}

		private void OnLocalizeText(Localizer.LocalizeTextsEvent e)
		{
			ReplacePlayerName();
		}

		private void ReplacePlayerName()
		{
			if(m_messageText.text.Contains(playerId)) m_messageText.text = m_messageText.text.Replace(playerId, PlayerData.Instance.Nickname);
		}

		public void Yes()
		{
			BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(Instantiate(m_shipClearedPopup), false);
			NonPersistentSingleton<ShipyardUI>.Instance.TradeShip();
			Close();
		}
	}
}
