/*
 * Shows the sell indicator and opens the trade popup for the ship in the current shipyard slot.
 * One condition check decides both: no special offer may be available, the Yard tab must be open,
 * a ship must be present and the shipyard must allow selling that slot. The check runs again on
 * enable, after a ship sale, on slot activation and on special-offer changes.
 */
using UnityEngine;
using Zenject;
using SpecialOffers;

namespace UI.Buttons
{
	public class SellModulesButton : MonoBehaviour
	{
		[Inject]
		private Shipyard _shipyard;

		[Inject]
		private ShipyardUI _shipyardUi;
		
		[Inject]
		private Popup.PopupManager _popupManager;
		
		[Inject]
		private SpecialOfferService _specialOfferService;
		
		[SerializeField] GameObject _content;

		void Awake()
		{
			EventManager.Attach<ShipSellEvent>(OnShipSold);
			EventManager.Attach<Events.ShipyardSlotActivated>(OnSlotActivated);

			_specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;
			_specialOfferService.SpecialOffersUpdated += CheckSellIndicator;
			
			// The button is looked up among the children, so this component can sit above it.
			GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(ShowTradeShipPopup);
		}

		private void OnEnable()
		{
			CheckSellIndicator();
		}

		private void OnDestroy()
		{
			EventManager.Detach<ShipSellEvent>(OnShipSold);
			EventManager.Detach<Events.ShipyardSlotActivated>(OnSlotActivated);

			_specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
			_specialOfferService.SpecialOffersUpdated -= CheckSellIndicator;
		}

		private void CheckSellIndicator()
		{
			var showSell = CheckConditions();
			_content.SetActive(showSell);
		}

		private bool CheckConditions()
		{
			return !_specialOfferService.IsAvailableSpecialOfferExists
			       && _shipyardUi.CurrentTab == ShipyardTabType.Yard
			       && _shipyardUi.GetCurrentShip() != null
			       && _shipyard.CanSell(_shipyardUi.CurrentSlot);
		}
		
		private void OnShipSold(ShipSellEvent e)
		{
			CheckSellIndicator();
		}

		private void OnSlotActivated(Events.ShipyardSlotActivated e)
		{
			CheckSellIndicator();
		}

		private void OnSpecialOfferObtained(string offerId)
		{
			CheckSellIndicator();
		}

		private void ShowTradeShipPopup()
		{
			// The conditions are checked again on click because they may have changed since the
			// indicator was drawn. If they fail, the indicator is redrawn instead.
			if (CheckConditions())
			{
				var ship = _shipyardUi.GetCurrentShip();
			
				_popupManager.ShowTradeShipPopup(ship.HardRewardForTrade);
			}
			else
			{
				CheckSellIndicator();
			}
		}
	}
}
