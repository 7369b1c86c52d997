/*
 * Config entry for one promo placement, read from the JSON keys named in the attributes. A
 * MaxCount of 0 means unlimited, and ShipCategory None and an empty TrafficTypes list mean no
 * category or traffic filter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data {
    [Serializable]
    public class PlacementSettings {
        [JsonProperty("id")]
        public string Id;
        [JsonProperty("maxCount")]
        public int MaxCount;
        [JsonProperty("ship")]
        public string Ship;
        [JsonProperty("shipCategory")]
        public Blueprint.ShipCategory ShipCategory = Blueprint.ShipCategory.None;
        [JsonProperty("trafficType")]
        public List<string> TrafficTypes = new List<string>();
    }
}
