/*
 * Shows a free-repair button while any unexpired chest from purchases or free offers has repairs
 * left, labelled with the repairs remaining and the total. A click disables the button and asks
 * the shipyard to repair without a price. The button refreshes on enable and whenever either
 * service reports chests available.
 */
using Data;
using Purchases;
using System;
using System.Collections.Generic;
using System.Linq;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using FreeOffers;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public class FreeRepairButton : MonoBehaviour
	{
		[SerializeField]
		private Text _text;

		[Inject]
		private Localizer _localizer;

		[Inject]
		private PurchasesService _purchasesService;

		[Inject]
		private FreeOffersService _freeOffersService;

		[Inject]
		private Shipyard _shipyard;
		
		private Button _button;

		private void Awake()
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(Repair);
			_purchasesService.ChestsAvailable += OnChestsAvailable;
			_freeOffersService.ChestsAvailable += OnChestsAvailable;
		}

		private void OnEnable()
		{
			Refresh();
		}

		private void OnDestroy()
		{
			_purchasesService.ChestsAvailable -= OnChestsAvailable;
			_freeOffersService.ChestsAvailable -= OnChestsAvailable;
		}

		private void OnChestsAvailable(List<string> list)
		{
			Refresh();
		}

		private void Refresh()
		{
			var chests = _purchasesService.GetNotExpiredChests();
			
			// Appends to the list the purchases service returned, and both sums below use this
			// combined list.
			chests.AddRange(_freeOffersService.GetNotExpiredChests());
			
			var amount = chests.Sum(x => x.FreeRepairsCountLeft);
			// Chests without settings add zero to the total. Example: chests with 1 and 2 repairs
			// left, each set to 3, show 3/6.
			var totalFreeRepairs = chests.Sum(x => AbstractChestsService.FindChestSettings(x)?.FreeRepairsCount ?? 0);
			
			gameObject.SetActive(amount > 0);
			_button.interactable = amount > 0;
			
			_text.text = $"{_localizer.Convert("%SHOP_BUNDLE_BONUS%")} {amount}/{totalFreeRepairs}";
		}
		
		private void Repair()
		{
			_button.interactable = false;
			_shipyard.RepairShipWithoutPrice(true);
		}
	}
}
