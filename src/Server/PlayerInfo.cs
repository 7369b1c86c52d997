/*
 * A player's id, nickname, level and both currency balances, filled from JSON under the lower-case
 * attribute names.
 */
using Newtonsoft.Json;

namespace Server
{
	[System.Serializable]
	public class PlayerInfo
	{
		[JsonProperty("playerId")]
		public long PlayerId;

		[JsonProperty("nickname")]
		public string Nickname;

		[JsonProperty("level")]
		public long Level;

		[JsonProperty("softCurrency")]
		public long SoftCurrency;

		[JsonProperty("hardCurrency")]
		public long HardCurrency;
	}
}
