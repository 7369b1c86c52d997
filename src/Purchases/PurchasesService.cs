/*
 * Supplies purchase data to the chest logic shared through AbstractChestsService and manages
 * referred ships. Referred-ship bundles are the player's stored bundle ids that resolve to
 * purchase settings with ShipRequiredLevel at or below the current level.
 * CheckAvailableReferredShips broadcasts their ids. TakeReferredShipFromBundle asks the server for
 * a ship only when its bundle is in that list, and it raises ReferredShipTaken from the server
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.StarterPack;
using UI;
using UI.Popup;
using Events;
using Services;
using UnityEngine;
using Zenject;
using ChestSettings = Data.StarterPack.ChestSettings;

namespace Purchases
{
    public class PurchasesService : AbstractChestsService
    {
        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<List<string>> ReferredShipAvailable = bundleIds => { };
        public event Action<string> ReferredShipTaken = bundleId => { };

        public void CheckAvailableReferredShips()
        {
            var availableReferredShipBundles = GetAvailableReferredShipBundles();
            ReferredShipAvailable(availableReferredShipBundles.Select(x => x.BundleId).ToList());
        }
        
        public void TakeReferredShipFromBundle(string bundleId)
        {
            var availableReferredShipBundles = GetAvailableReferredShipBundles();
            if (!availableReferredShipBundles.Any(x => x.BundleId == bundleId))
                return;
            
            // ReferredShipTaken is raised only from this server callback; PurchasesMonitor then
            // runs the availability check again.
            _serverManager.TakeReferredShip(bundleId, () => ReferredShipTaken(bundleId));
        }

        public List<PurchaseSettings> GetAvailableReferredShipBundles()
        {
            if (_playerData.Purchases.ReferredShipBundleIds.Count == 0)
            {
                return new List<PurchaseSettings>();
            }
            
            // Example: stored ids [a, b, c], where a requires level 5, b requires level 9 and c is
            // unknown. At player level 7, only a's settings are returned. Each kept id is looked
            // up twice, and a duplicated stored id appears twice.
            var incompleteBundles = _playerData.Purchases.ReferredShipBundleIds
                .Where(x =>
                {
                    var bundle = Settings.Instance.Purchases.FirstOrDefault(y => y.BundleId == x);
                    return bundle != null && bundle.ShipRequiredLevel <= _playerData.PlayerLevel;
                })
                .Select(x => Settings.Instance.Purchases.FirstOrDefault(y => y.BundleId == x))
                .ToList();
            return incompleteBundles;
        }

        public override ChestSettings GetChestSettings(ChestData chestData)
        {
            var purchaseBundle =
                Settings.Instance.Purchases.FirstOrDefault(x => x.BundleId == chestData.BundleId);
            if (purchaseBundle != null) return purchaseBundle.ChestSettings;
            // Unlike the other lookups here, a chest whose bundle id has no purchase settings
            // throws instead of returning null.
            throw new Exception($"Chest settings {chestData.BundleId} not exists");
        }

        protected override List<ChestData> GetChestsData()
        {
            return _playerData.Purchases.Chests;
        }
    }
}
