/*
 * Configuration for one starter pack offer, read from JSON. It holds sale figures, a fake pack
 * size and time, and nested chest, reward and conditions sections.
 */
using System;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
	[Serializable]
	public class StarterPackSettings
	{
		[JsonProperty("bundleId")] public string BundleId;
		[JsonProperty("descriptionId")] public string DescriptionId;
		[JsonProperty("salePercents")] public int SalePercents;
		[JsonProperty("saleOldPrice")] public float SaleOldPrice;
		[JsonProperty("fakePackAvailableTime")] public int FakePackAvailableTime;
		[JsonProperty("fakePackSize")] public int FakePackSize;
		

		[JsonProperty("chest")] public ChestSettings Chest;
		/// <summary>
		/// Reward and Conditions are created up front so the constructor can write into them. Chest
		/// starts null and is only assigned, never filled in.
		/// </summary>
		[JsonProperty("reward")] public RewardSettings Reward = new RewardSettings();
		[JsonProperty("conditions")] public ConditionsSettings Conditions = new ConditionsSettings();

		/// <summary>
		/// Builds a pack with a single ship reward and sets both level bounds to
		/// playerLevelRequirement; for example, 5 gives min 5 and max 5.
		/// </summary>
		public StarterPackSettings(string bundleId, int hardCurrency, string shipId, int availableTime,
			int playerLevelRequirement, string descriptionId, ChestSettings chest)
		{
			BundleId = bundleId;
			Reward.HardCurrency = hardCurrency;
			Reward.ShipIds.Add(shipId);
			Conditions.AvailableTime = availableTime;
			Conditions.PlayerMinLevel = playerLevelRequirement;
			Conditions.PlayerMaxLevel = playerLevelRequirement;
			DescriptionId = descriptionId;
			Chest = chest;
		}
		
		[JsonIgnore]
		public bool ChestExists => Chest != null && Chest.Duration > 0;
		[JsonIgnore]
		public bool FakePackExists => FakePackSize > 0 && FakePackAvailableTime > 0;
	}
}
