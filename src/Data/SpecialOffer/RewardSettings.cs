/*
 * Describes what a starter pack grants, read from JSON: a description key, a main icon and its
 * type, currency amounts, and lists of ship ids and module ids.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
	[Serializable]
	public class RewardSettings
	{
		[JsonProperty("descriptionId")] public string DescriptionId;
		[JsonProperty("mainIconType")] public MainIconType MainIconType;
		[JsonProperty("mainIcon")] public string MainIcon;
		[JsonProperty("softCurrency")] public int SoftCurrency;
		[JsonProperty("hardCurrency")] public int HardCurrency;
		/// <summary>
		/// The lists start empty so the StarterPackSettings constructor can add a ship id right
		/// after construction.
		/// </summary>
		[JsonProperty("shipIds")] public List<string> ShipIds = new List<string>();
		[JsonProperty("moduleIds")] public List<string> ModuleIds = new List<string>();
	}
}
