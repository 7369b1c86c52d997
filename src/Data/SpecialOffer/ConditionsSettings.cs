/*
 * Lists the conditions that a starter pack configuration carries, read from JSON: level ranges,
 * time ranges, spending bounds, an available time, a deeplink id, and lists of traffic types,
 * campaigns and countries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
	[Serializable]
	public class ConditionsSettings
	{
		/// <summary>
		/// The StarterPackSettings constructor sets both level bounds to one value, which limits
		/// the pack to a single level.
		/// </summary>
		[JsonProperty("playerMinLevel")] public int PlayerMinLevel;
		[JsonProperty("playerMaxLevel")] public int PlayerMaxLevel;
		[JsonProperty("minDurationInGame")] public long MinDurationInGame;
		[JsonProperty("maxDurationInGame")] public long MaxDurationInGame;
		[JsonProperty("minSpentMoney")] public long MinSpentMoney;
		[JsonProperty("maxSpentMoney")] public long MaxSpentMoney;
		[JsonProperty("availableTime")] public int AvailableTime;
		
		/// <summary>
		/// The lists start empty, so a JSON object that omits them still yields empty lists rather
		/// than null.
		/// </summary>
		[JsonProperty("trafficType")] public List<string> TrafficTypes = new List<string>();
		[JsonProperty("campaigns")] public List<string> Campaigns = new List<string>();
		[JsonProperty("deeplinkId")] public string DeeplinkId;
		[JsonProperty("countries")] public List<string> Countries = new List<string>();
	}
}
