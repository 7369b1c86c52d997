/*
 * JSON settings for one campaign map: mission, reward and connector hexes, plus a group and a
 * minimum level. GetHexSettings yields every hex lazily: missions from the highest row down, in
 * ascending column order within a row, then rewards and connectors in list order. Text keys are
 * built from the upper-cased Id, so Id "c1" gives NameId "%C1_NAME%".
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Campaign.Settings
{
	[System.Serializable]
	public class CampaignSettings
	{
		public IEnumerable<CampaignHexSettings> GetHexSettings ()
		{
			// The order is rebuilt on each enumeration, so it reflects any later replacement of
			// Missions.
			var orderedMissions = Missions.OrderByDescending (x => x.Row).ThenBy (x => x.Column);

			foreach (CampaignHexSettings missionSetting in orderedMissions)
			{
				yield return missionSetting;
			}

			foreach (CampaignHexSettings rewardSetting in Rewards)
			{
				yield return rewardSetting;
			}

			foreach (CampaignHexSettings connectorSetting in Connectors)
			{
				yield return connectorSetting;
			}
		}

		[JsonProperty ("id")]
		public string Id;

		[JsonIgnore]
		public string DescriptionId
		{
			get { return string.Format ("%{0}_DESCRIPTION%", Id.ToUpper ()); }
		}

		[JsonIgnore]
		public string NameId
		{
			get { return string.Format ("%{0}_NAME%", Id.ToUpper ()); }
		}

		[JsonIgnore]
		public string SectorId
		{
			get { return string.Format ("%{0}_SECTOR%", Id.ToUpper ()); }
		}

		[JsonProperty ("missions")]
		public List<CampaignMissionSettings> Missions = new List<CampaignMissionSettings>();

		[JsonProperty ("rewards")]
		public List<CampaignRewardSettings> Rewards = new List<CampaignRewardSettings>();

		[JsonProperty ("connectors")]
		public List<CampaignConnectorSettings> Connectors = new List<CampaignConnectorSettings>();

		[JsonProperty ("groupId")]
		public string GroupId;

		[JsonProperty ("minLevel")]
		public int MinLevel;
	}
}
