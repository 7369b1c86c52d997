/*
 * Player totals returned by the server after a reward is taken; ToString feeds the log line in
 * TakeReward and leaves out Campaign.
 */
using Campaign.Data;

namespace Campaign
{
	public class TakeCampaignRewardResult
	{
		public CampaignData Campaign { get; set; }
		
		public int Level { get; set; }
		public long Experience { get; set; }

		public int Soft { get; set; }
		public int Hard { get; set; }

		public override string ToString()
		{
			return $"{nameof(Level)}: {Level}, {nameof(Experience)}: {Experience}, {nameof(Soft)}: {Soft}, {nameof(Hard)}: {Hard}";
		}
	}
}
