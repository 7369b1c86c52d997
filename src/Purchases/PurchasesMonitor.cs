/*
 * Keeps referred-ship availability current by having PurchasesService check it again on Start,
 * after every bundle purchase event, after each level change and after a referred ship is taken.
 * For a successful purchase whose settings ask for it, a purchase popup is shown before that
 * check.
 */
using System.Linq;
using Data;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Purchases
{
    public class PurchasesMonitor : MonoBehaviour
    {
        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        [Inject] private PurchasesService _purchasesService;
        [Inject] private PopupManager _popupManager;

        private void Awake()
        {
            EventManager.Attach<BundlePurchaseEvent>(OnPurchase);
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
            _purchasesService.ReferredShipTaken += OnReferredShipTaken;
        }

        private void Start()
        {
            CheckAvailableItems();
        }

        private void OnDestroy()
        {
            EventManager.Detach<BundlePurchaseEvent>(OnPurchase);
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
            _purchasesService.ReferredShipTaken -= OnReferredShipTaken;
        }

        private void OnPurchase(BundlePurchaseEvent bundlePurchaseEvent)
        {
            // Null when no configured purchase has this bundle id; in that case no popup is shown,
            // but the check still runs.
            var purchaseSettings =
                Settings.Instance.Purchases.FirstOrDefault(x => x.BundleId == bundlePurchaseEvent.Bundle);
            if (bundlePurchaseEvent.Success && purchaseSettings != null && purchaseSettings.NeedToShowPurchasePopup)
            {
                _popupManager.ShowPurchasePopup(purchaseSettings);
            }
            
            CheckAvailableItems();
        }
        
        private void OnReferredShipTaken(string s)
        {
            // The taken bundle id is not used; the full list is checked again and broadcast.
            _purchasesService.CheckAvailableReferredShips();
        }
        
        private void OnPlayerLevelChanged()
        {
            _purchasesService.CheckAvailableReferredShips();
        }

        private void CheckAvailableItems()
        {
            _purchasesService.CheckAvailableReferredShips();
        }
    }
}
