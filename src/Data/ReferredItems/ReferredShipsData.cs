/*
 * JSON container of referred ships and of ship ids under modifyShipIds; both lists start empty, so
 * absent keys leave them non-null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.ReferredItems {
    [System.Serializable]
    public class ReferredShipsData {
        [JsonProperty("ships")]
        public List<ReferredShip> Ships = new List<ReferredShip>();
        [JsonProperty("modifyShipIds")]
        public List<string> ModifyShipIds = new List<string>();
    }
}
