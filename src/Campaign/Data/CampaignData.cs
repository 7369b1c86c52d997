using System.Collections.Generic;
using Newtonsoft.Json;

namespace Campaign.Data
{
	/// <summary>
	/// The player's progress in one campaign, as the server keeps it: the state of each mission and reward hex that
	/// has one, and whether the campaign is done.
	/// </summary>
	[System.Serializable]
	public class CampaignData
	{
		[JsonProperty ("id")]
		public string Id;

		/// <summary>
		/// Only hexes the server has opened are listed; a hex missing here counts as unavailable.
		/// </summary>
		[JsonProperty ("actions")]
		public List<CampaignActionData> Actions = new List<CampaignActionData>();

		[JsonProperty ("completed")]
		public bool IsCompleted
		{
			get;
			set;
		}
	}
}
