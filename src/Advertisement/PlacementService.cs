/*
 * Decides whether a promo placement may be shown and passes accepted ids to IPromoPlacements. Show
 * is the common gate: it finds the placement's settings by id, filters by the player's conversion
 * status, then enforces a per-id show limit counted in PlayerPrefs under "ap."-prefixed keys. The
 * other public methods map game situations to ids, either fixed constants or placements picked
 * from settings by ship or category.
 */
using System.Linq;
using UnityEngine;

namespace Advertisement {
    public class PlacementService {
        public const string NoCelestium = "firstTimeNotEnoughCelestium";
        public const string NoCredits = "firstTimeNotEnoughCredits";
        public const string BlackMarketExit = "blackMarketExit";
        public const string FiveDefeats = "fiveDefeats";
        
        private readonly IPromoPlacements _promoPlacements;
        private readonly Settings _settings;
        private readonly Data.BlueprintDatabase _blueprints;
        private readonly Data.PlayerData _playerData;
        private readonly Shipyard _shipyard;
        /// <summary>
        /// Losses since the last victory or the last five-defeat show, kept in memory only.
        /// </summary>
        private int _defeats;
        
        public PlacementService(IPromoPlacements promoPlacements, Settings settings, Data.BlueprintDatabase blueprints,
                Data.PlayerData playerData, Shipyard shipyard) {
            _promoPlacements = promoPlacements;
            _settings = settings;
            _blueprints = blueprints;
            _playerData = playerData;
            _shipyard = shipyard;
        }

        public void ShowNotEnoughHard() {
            Show(NoCelestium);
        }
        
        public void ShowNotEnoughSoft() {
            Show(NoCredits);
        }

        public void ShowBlackMarketExit() {
            Show(BlackMarketExit);
        }

        public void ShowShip(int playerLevel) {
            // Placements are tried in settings order for ships unlocking exactly at this level,
            // stopping at the first one Show accepts.
            foreach (var placement in _settings.Placements.Where(p => !string.IsNullOrEmpty(p.Ship))) {
                if (_blueprints.GetBlueprint(placement.Ship).requiredLevel == playerLevel && Show(placement.Id)) {
                    break;
                }
            }
        }

        public void ShowShipCategory(Data.Blueprint.ShipCategory category, int playerLevel) {
            if (category == Data.Blueprint.ShipCategory.None) return;
            
            foreach (var placement in _settings.Placements.Where(p => p.ShipCategory == category)) {
                // This test ignores the placement itself: if no purchasable blueprint of the
                // category is unlocked yet, no placement is tried.
                if (_blueprints.VisibleForPurchaseBlueprints
                        .Where(b => b.category == category).Any(b => b.requiredLevel <= playerLevel) &&
                        Show(placement.Id)) {
                    break;
                }
            }
        }

        public void ShowFiveDefeats(bool isVictory) {
            if (isVictory) {
                _defeats = 0;
                return;
            }

            var current = _shipyard.GetTopShip();
            // Losses count only while the top ship's mods value is 0, and a loss with any other
            // value leaves the count as is; at five the count resets before showing.
            if (current.mods != 0) return;
            
            _defeats++;
            if (_defeats >= 5) {
                _defeats = 0;
                Show(FiveDefeats);
            }
        }

        public bool Show(string id) {
            var settings = GetSettings(id);
            if (settings != null && settings.TrafficTypes.Count > 0) {
                // An empty list matches every player; a null conversion status passes only a list
                // that holds null.
                if (!settings.TrafficTypes.Contains(_playerData.ConversionData?.Status)) {
                    return false;
                }
            }
            
            var maxCount = GetMaxCount(id);
            if (maxCount > 0) {
                // The count rises even past the limit: with MaxCount 2 the third call stores 3 and
                // returns false. MaxCount 0 or missing settings means unlimited, with no counting.
                var count = IncreaseCount(id);
                if (count > maxCount) return false;
            }
            _promoPlacements.ShowPlacement(id);
            return true;
        }

        private Data.PlacementSettings GetSettings(string id) {
            return _settings.Placements.FirstOrDefault(p => p.Id == id);
        }

        private int GetMaxCount(string id) {
            var settings = GetSettings(id);
            return settings?.MaxCount ?? 0;
        }
        
        private int GetData(string id) {
            return PlayerPrefs.GetInt(GetKey(id));
        }

        private static string GetKey(string id) {
            return $"ap.{id}";
        }

        private int IncreaseCount(string id) {
            var count = GetData(id);
            count++;
            PlayerPrefs.SetInt(GetKey(id), count);
            return count;
        }

        public void RemoveAllData() {
            foreach (var p in _settings.Placements) {
                RemoveData(p.Id);
            }
        }

        public void RemoveData(string id) {
            PlayerPrefs.DeleteKey(GetKey(id));
        }
    }
}
