/*
 * Saved state of one campaign action, stored in JSON under the short keys "id" and "s".
 * IsCompleted is computed and not saved.
 */
using Newtonsoft.Json;

namespace Campaign.Data
{
	[System.Serializable]
	public class CampaignActionData
	{
		[JsonProperty ("id")]
		public string Id;

		[JsonProperty ("s")]
		public CampaignActionState State
		{
			get;
			set;
		}

		[JsonIgnore]
		public bool IsCompleted { get { return State == CampaignActionState.Completed; } }
	}
}
