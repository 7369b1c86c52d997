/*
 * Abstract base that decides which chests can be opened, using times from ChestData, a
 * ChestSettings returned by the subclass and the player's server time. A chest is expired once its
 * start time plus Duration is reached, and restored once its last-open time plus Restoration is
 * reached. Available chests are those not expired and restored; opening goes through ServerManager
 * and raises ChestOpened on success. FindChestSettings is a static lookup subclasses can use,
 * checking purchase settings before free offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.StarterPack;
using Zenject;

namespace Services
{
    public abstract class AbstractChestsService
    {
        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;

        public abstract ChestSettings GetChestSettings(ChestData chestData);

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check when
        /// nothing is subscribed.
        /// </summary>
        public event Action<List<string>> ChestsAvailable = bundleIds => {};
        public event Action<string> ChestOpened = bundleId => {};

        protected abstract List<ChestData> GetChestsData();

        public void CheckAvailableChests()
        {
            var availableChests = GetAvailableChests();
            ChestsAvailable(availableChests.Select(x => x.BundleId).ToList());
        }

        /// <summary>
        /// Chests still running but waiting for restoration after their last opening.
        /// </summary>
        public List<ChestData> GetNotRestoredChests()
        {
            if (GetChestsData().Count == 0)
            {
                return new List<ChestData>();
            }

            var notRestoredChests = GetChestsData()
                .Where(x =>
                {
                    var chestSettings = GetChestSettings(x);
                    return !IsChestExpired(x, chestSettings) && !IsChestRestored(x, chestSettings);
                })
                .ToList();

            return notRestoredChests;
        }
        
        public List<ChestData> GetNotExpiredChests()
        {
            if (GetChestsData().Count == 0)
            {
                return new List<ChestData>();
            }
            
            var notExpiredChests = GetChestsData()
                .Where(x => !IsChestExpired(x, GetChestSettings(x)))
                .ToList();

            return notExpiredChests;
        }

        public List<ChestData> GetAvailableChests()
        {
            var allChests = GetChestsData();
            
            if (allChests.Count == 0)
            {
                return new List<ChestData>();
            }
            
            var availableChests = GetChestsData()
                .Where(x =>
                {
                    var chestSettings = GetChestSettings(x);
                    
                    return !IsChestExpired(x, chestSettings) && IsChestRestored(x, chestSettings);
                })
                .ToList();

            return availableChests;
        }

        /// <summary>
        /// Does nothing if the bundle is not currently available. On server success ChestOpened is
        /// raised before onSuccess.
        /// </summary>
        public void OpenAvailableChestFromBundle(string bundleId, Action onSuccess = null)
        {
            var availableChests = GetAvailableChests();

            var hasCurrentChest = availableChests.Any(x => x.BundleId == bundleId);

            if (hasCurrentChest)
            {
                _serverManager.OpenChestFromBundle(bundleId, () =>
                {
                    ChestOpened(bundleId);
                
                    onSuccess?.Invoke();
                });
            }
            
        }

        /// <summary>
        /// Goes negative once the restoration moment has passed; the expiration variant below does
        /// the same.
        /// </summary>
        public long TimeLeftForChestRestoration(ChestData chestData)
        {
            return chestData.LastOpenedTime + GetChestSettings(chestData).Restoration - _playerData.ServerTime;
        }
        
        public long TimeLeftForChestExpiration(ChestData chestData)
        {
            return chestData.TimeOfStart + GetChestSettings(chestData).Duration - _playerData.ServerTime;
        }

        public bool IsChestExpired(ChestData chestData, ChestSettings chestSettings = null)
        {
            if (chestSettings == null)
            {
                chestSettings = GetChestSettings(chestData);
            }
            
            // Expired when server time reaches start plus duration: start 1000, duration 600 and
            // server time 1600 give 1600 < 1601, so it is expired.
            return chestData.TimeOfStart + chestSettings.Duration < _playerData.ServerTime + 1;
        }
        
        public bool IsChestRestored(ChestData chestData, ChestSettings chestSettings = null)
        {
            if (chestSettings == null)
            {
                chestSettings = GetChestSettings(chestData);
            }
            
            // Same boundary as expiry: restored from the second LastOpenedTime + Restoration is
            // reached.
            return chestData.LastOpenedTime + chestSettings.Restoration < _playerData.ServerTime + 1;
        }
        
        public static ChestSettings FindChestSettings(ChestData chestData)
        {
            var starterPackSettings = CustomScriptableObject<Settings>.Instance
                .Purchases.FirstOrDefault(x => x.BundleId == chestData.BundleId);

            if (starterPackSettings != null)
            {
                return starterPackSettings.ChestSettings;
            }

            var freeOfferSettings = CustomScriptableObject<Settings>.Instance
                .FreeOffers.FreeOffers.FirstOrDefault(x => x.Id == chestData.BundleId);

            if (freeOfferSettings != null)
            {
                return freeOfferSettings.Chest;
            }

            // Thrown when the bundle id matches neither a purchase bundle nor a free-offer id.
            throw new Exception($"Chest settings {chestData.BundleId} not exists");
        }
    }
}
