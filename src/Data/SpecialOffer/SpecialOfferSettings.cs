/*
 * JSON-mapped settings for special offers. Each SpecialOfferSettings describes one offer sold
 * under one or more bundle ids, and SpecialOffersSettings holds the list and finds an offer by
 * bundle id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Data.SpecialOffer {
    [System.Serializable]
    public class SpecialOfferSettings {
        [JsonProperty("bundleIds")]
        public List<string> BundleIds = new List<string>();
        [JsonProperty("descriptionId")]
        public string DescriptionId;
        [JsonProperty("salePercents")]
        public int SalePercents;
        [JsonProperty("reward")]
        public RewardSettings Reward = new RewardSettings();
        [JsonProperty("conditions")]
        public ConditionsSettings Conditions = new ConditionsSettings();
        [JsonProperty("fakePackAvailableTime")]
        public int FakePackAvailableTime;
        [JsonProperty("fakePackSize")]
        public int FakePackSize;
        /// <summary>
        /// A chest counts only when present with a positive duration; both computed flags are
        /// JsonIgnore, so they are never written or read as keys.
        /// </summary>
        [JsonIgnore]
        public bool ChestExists => Chest != null && Chest.Duration > 0;
        [JsonIgnore]
        public bool FakePackExists => FakePackSize > 0 && FakePackAvailableTime > 0;
        [JsonProperty("chest")]
        public ChestSettings Chest;
        [JsonProperty("placementId")]
        public string PlacementId;
    }
}

namespace Data.SpecialOffer {
    [System.Serializable]
    public class SpecialOffersSettings {

        [JsonProperty("offers")]
        public List<SpecialOfferSettings> Offers;

        public SpecialOffersSettings(IEnumerable<SpecialOfferSettings> offers) {
            this.Offers = new List<SpecialOfferSettings>(offers);
        }

        public SpecialOfferSettings GetSpecialOffer(string id) {
            // Returns the first offer whose bundle ids contain the id, or null when none does; if
            // two offers share a bundle id, list order decides.
            return this.Offers.FirstOrDefault(x => x.BundleIds.Contains(id));
        }
    }
}
