/*
 * Describes a purchase offer read from JSON, with its soft and hard currency amounts, required
 * ship level, ship, modules, chest and bundle. Also holds the per-player purchase data: referred
 * ship bundle ids and chest state.
 */
using Data.StarterPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Data
{
    [Serializable]
    public class PurchaseSettings
    {
        [JsonProperty("needToShowPurchasePopup")]
        public bool NeedToShowPurchasePopup;

        [JsonProperty("soft")]
        public int Soft;

        [JsonProperty("hard")]
        public int Hard;

        [JsonProperty("shipRequiredLevel")]
        public int ShipRequiredLevel;

        [JsonProperty("shipId")]
        public string ShipId;

        [JsonProperty("modules")]
        public List<string> Modules;

        [JsonProperty("chestSettings")]
        public ChestSettings ChestSettings;

        [JsonProperty("bundleId")]
        public string BundleId;

        [JsonProperty("creditsOnFirst")]
        public int CreditsOnFirst;

        /// <summary>
        /// Only a chest with a positive Duration counts, so a zero-duration chest reads as absent.
        /// </summary>
        [JsonIgnore]
        public bool IsChestExists { get => ChestSettings != null && ChestSettings.Duration > 0; }
    }

    [Serializable]
    public class PurchasesData
    {
        [JsonProperty("referredShipBundleIds")]
        public List<string> ReferredShipBundleIds = new List<string>();

        [JsonProperty("chests")]
        public List<ChestData> Chests = new List<ChestData>();
    }
}
