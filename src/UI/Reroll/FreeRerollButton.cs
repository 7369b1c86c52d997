/*
 * Offers a free reroll of the opponent while any unexpired chest, bought or from a free offer,
 * still has free opponent-avoid uses left. The counter shows remaining uses over the total granted
 * by those chests' settings. It refreshes on Start, after each enemy ship load and when either
 * service announces new chests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using FreeOffers;
using Purchases;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;
using Object = System.Object;

namespace UI.Reroll {
  [RequireComponent(typeof(Button))]
  public class FreeRerollButton : MonoBehaviour {
    [SerializeField]
    private Text _text;

    private Button _button;

    [Inject]
    private Settings _settings;

    [Inject]
    private Localizer _localizer;

    [Inject]
    private PlayerData _playerData;

    [Inject]
    private PurchasesService _purchasesService;

    [Inject]
    private FreeOffersService _freeOffersService;
    private void Awake() {
      _button = GetComponent<Button>();
      _button.onClick.AddListener(Reroll);
      EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
      _purchasesService.ChestsAvailable += OnChestsAvailable;
      _freeOffersService.ChestsAvailable += OnChestsAvailable;
    }

    private void Start() {
      Refresh();
    }

    private void OnDestroy() {
      _purchasesService.ChestsAvailable -= OnChestsAvailable;
      _freeOffersService.ChestsAvailable -= OnChestsAvailable;
      EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
    }

    private void OnChestsAvailable(List<string> list) {
      Refresh();
    }

    private void OnEnemyShipLoaded(EnemyShipLoaded e) {
      Refresh();
    }

    private void Refresh() {
      var available = _purchasesService.GetNotExpiredChests();
      available.AddRange(_freeOffersService.GetNotExpiredChests());
      var availableRequests = available.Sum(x => x.FreeOpponentsAvoidLeft);
      // Chests without matching settings add zero to the total; e.g. two chests with 1 and 2 uses
      // left, each granting 3, show 3/6.
      var totalRequests = available.Sum(x => Services.AbstractChestsService.FindChestSettings(x)?.FreeOpponentsAvoidCount ?? 0);
      gameObject.SetActive(availableRequests > 0);
      _button.interactable = availableRequests > 0;
      _text.text = $"{_localizer.Convert("%SHOP_BUNDLE_BONUS%")} {availableRequests}/{totalRequests}";
    }

    private void Reroll() {
      // Stays disabled until a later Refresh, so repeated clicks cannot queue more rerolls.
      _button.interactable = false;
      RerollManager.Instance.Reroll(false, false, true);
    }
  }
}
