/*
 * JSON wrapper that holds the campaign list under the "campaigns" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Campaign.Data
{
	public class CampaignDataList
	{
		[JsonProperty ("campaigns")]
		public List<CampaignData> Campaigns
		{
			get;
			set;
		}
	}
}
