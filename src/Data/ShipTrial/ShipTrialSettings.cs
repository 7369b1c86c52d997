/*
 * JSON settings for one ship trial: whether it is active, its ship and durability, its preview,
 * min and max levels, and how long the try and buy offers last.
 */
using Newtonsoft.Json;

namespace Data.ShipTrial
{
	[System.Serializable]
	public class ShipTrialSettings
	{
		[JsonProperty("id")]
		public string Id;

		[JsonProperty("active")]
		public bool IsActive;

		[JsonProperty("shipId")]
		public string ShipId;

		[JsonProperty("durability")]
		public int Durability;

		[JsonProperty("previewLevel")]
		public long PreviewLevel;

		[JsonProperty("minLevel")]
		public long MinLevel;

		[JsonProperty("maxLevel")]
		public long MaxLevel;

		[JsonProperty("tryOfferTime")]
		public long TryOfferTime;

		[JsonProperty("buyOfferTime")]
		public long BuyOfferTime;
	}
}
