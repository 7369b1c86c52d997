using System;
using Newtonsoft.Json;

namespace Data
{
	/// <summary>
	/// The player's state of one chest from a bought bundle or a free offer, as the server keeps it. Times are server
	/// seconds; the chest's length and restoration come from its ChestSettings, found by BundleId.
	/// </summary>
	[Serializable]
	public class ChestData
	{
		[JsonProperty("bundleId")] public string BundleId;
		[JsonProperty("timeOfStart")] public long TimeOfStart;
		[JsonProperty("lastOpenedTime")] public long LastOpenedTime;
		[JsonProperty("freeRepairsCountLeft")] public int FreeRepairsCountLeft;
		[JsonProperty("freeOpponentsAvoidLeft")] public int FreeOpponentsAvoidLeft;
	}
}
