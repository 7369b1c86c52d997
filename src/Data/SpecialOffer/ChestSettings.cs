/*
 * Describes the chest of a starter pack as read from JSON: a description key, currency amounts,
 * free repair and opponent-avoid counts, and two timing values.
 */
using System;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
	[Serializable]
	public class ChestSettings
	{
		[JsonProperty("descriptionId")] public string DescriptionId;
		[JsonProperty("softCurrency")] public int SoftCurrency;
		[JsonProperty("hardCurrency")] public int HardCurrency;
		/// <summary>
		/// StarterPackSettings counts a chest as present only when this is above zero.
		/// </summary>
		[JsonProperty("duration")] public int Duration;
		[JsonProperty("restoration")] public int Restoration;
		[JsonProperty("freeRepairsCount")] public int FreeRepairsCount;
		[JsonProperty("freeOpponentsAvoidCount")] public int FreeOpponentsAvoidCount;
	}
}
