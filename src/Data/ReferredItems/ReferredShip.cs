/*
 * JSON-mapped pair of a ship id and a bundle id; ToString renders them as [Id,BundleId].
 */
using Newtonsoft.Json;

namespace Data.ReferredItems {
    [System.Serializable]
    public class ReferredShip {
        [JsonProperty("id")]
        public string Id;
        [JsonProperty("bundleId")]
        public string BundleId;
        
        public override string ToString() {
            return $"[{Id},{BundleId}]";
        }
    }
}
