/*
 * Server payload for one special offer bundle, holding its state, timers and chest status, with
 * JsonProperty names matching the server keys.
 */
using Data.SpecialOffer;
using Newtonsoft.Json;

namespace Server
{
    [System.Serializable]
    public class SpecialOfferDataResponse
    {
        [JsonProperty("bundleId")]        public string    BundleId;
        [JsonProperty("state")]           public StarterPackState State;
        [JsonProperty("timeLeft")]        public long      TimeLeft;
        [JsonProperty("timeOfStart")]     public long      TimeOfStart;
        [JsonProperty("chestOpened")]     public bool      ChestOpened;
        [JsonProperty("chestTimeLeft")]   public long      ChestTimeLeft;
        [JsonProperty("chestRestorationTimeLeft")]   public long ChestRestorationTimeLeft;

        /// <summary>
        /// Summarises as {BundleId,TimeLeft,State}, and the chest fields are left out.
        /// </summary>
        public override string ToString()
        {
            return "{" + BundleId + "," + TimeLeft + "," + State + "}";
        }
    }
}
