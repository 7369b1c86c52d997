/*
 * Holds one mission's id with its campaign's and campaign group's ids; only the constructor sets
 * them, callers only read.
 */
namespace Campaign
{
	public struct MissionInfo
	{
		public string MissionId { get; private set; }
		public string CampaignId { get; private set; }
		public string CampaignGroupId { get; private set; }

		public MissionInfo(string missionId, string campaignId, string campaignGroupId)
		{
			MissionId = missionId;
			CampaignId = campaignId;
			CampaignGroupId = campaignGroupId;
		}
	}
}
