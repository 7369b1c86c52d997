/*
 * Checks a campaign and prepares it for upload. Starting from the first mission, it walks adjacent
 * hexes and gives each reward and connector the MissionId of the mission the walk came from. Each
 * mission visited is moved to the end of Missions, so the final list is in visit order.
 * _processedHexes records what has been reached, and ValidateResult then throws if any hex was
 * missed, if a reward or connector has no mission, or if two hexes other than connectors share an
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Campaign.Settings
{
	public class CampaignSettingsProcessor
	{
		private readonly CampaignSettings _campaign;
		private readonly List<CampaignHexSettings> _processedHexes = new List<CampaignHexSettings>();

		public CampaignSettingsProcessor (CampaignSettings campaign)
		{
			_campaign = campaign;
		}

		public void PrepareForServer ()
		{
			// The start mission is the one in the highest row, with the lowest column in that row.
			List<CampaignMissionSettings> orderedMissions = _campaign.Missions.OrderByDescending (m => m.Row).ThenBy (m => m.Column).ToList ();
			if (orderedMissions.Count == 0)
				throw new Exception ("0 missions in campaign");
			CampaignMissionSettings mission = orderedMissions.First ();
			SetMissionId (mission, mission.Id);
			ValidateResult ();
		}

		private void SetMissionId (CampaignHexSettings hex, string missionId)
		{
			// The list is filtered once, before the loops. A hex is skipped only if it was
			// processed before this call began.
			var processingHexes = new List<CampaignHexSettings> { hex };
			processingHexes.AddRange (GetNeighbors (hex));
			processingHexes = processingHexes.Where (h => _processedHexes.Contains (h) == false).ToList ();
			foreach (var mission in processingHexes.OfType<CampaignMissionSettings> ())
			{
				// Reaching a mission makes its own id the one passed on to hexes reached from it.
				if (mission == hex)
				{ 
					missionId = hex.Id;
					SetLastMission (missionId);
					_processedHexes.Add (mission);
				}
				else
					SetMissionId (mission, mission.Id);
			}
			foreach (var reward in processingHexes.OfType<CampaignRewardSettings> ())
			{
				// A reward takes the current mission id and passes it on to its own neighbors.
				reward.MissionId = missionId;
				_processedHexes.Add (reward);
				SetMissionId (reward, missionId);
			}
			foreach (var connector in processingHexes.OfType<CampaignConnectorSettings> ())
			{
				// A connector that is adjacent but not linked to this hex is skipped here; it can
				// be reached from one of its own ends.
				if (!connector.GetConnectedHexes ().Contains (hex.GetCoord ()))
					continue;
				HexCoord connectedHexCoord = connector.GetConnectedHexes ().Single (h => h != hex.GetCoord ());
				var connectedHexes = _campaign.GetHexSettings ().Where (h => h.GetCoord () == connectedHexCoord).ToList ();
				// More than one hex at the other end throws and lists them. No hex there makes
				// Single below throw.
				if (connectedHexes.Count > 1)
				{
					string connectedHexesDebug = connectedHexes.Aggregate ("", (s, h) => s + string.Format ("'{0}' ({1}),", h.Id, h.GetType ()));
					throw new Exception (string.Format ("{0} hexes at {1}: {2}", connectedHexes.Count, connectedHexCoord, connectedHexesDebug));
				}
				connector.MissionId = missionId;
				_processedHexes.Add (connector);
				SetMissionId (connectedHexes.Single (), missionId);
			}
		}

		/// <summary>
		/// The mission is moved to the end of a copy of the list. For example, starting from
		/// [A,B,C] and visiting A, C, B gives [B,C,A], then [B,A,C], then [A,C,B].
		/// </summary>
		private void SetLastMission (string missionId)
		{
			var missions = _campaign.Missions;
			CampaignMissionSettings last = missions.Single (m => m.Id == missionId);
			missions = new List<CampaignMissionSettings>(missions);
			missions.Remove (last);
			missions.Add (last);
			_campaign.Missions = missions;
		}

		private IEnumerable<CampaignHexSettings> GetNeighbors (CampaignHexSettings hexSettings)
		{
			var coord = hexSettings.GetCoord ();
			var neighbors = new List<HexCoord>();
			for (int i = 0; i < 6; i++)
			{
				neighbors.Add (coord.Neighbor (i));
			}
			// Any kind of hex at the six neighboring coordinates is returned.
			return _campaign.GetHexSettings ().Where (hex => neighbors.Contains (hex.GetCoord ()));
		}

		private void ValidateResult ()
		{
			var ids = new HashSet<string>();
			foreach (CampaignHexSettings hex in _campaign.GetHexSettings ())
			{
				if (_processedHexes.Contains (hex) == false)
				{
					throw new Exception (string.Format ("hex '{0}' {1} isn't processed", hex.Id, hex.GetCoord ()));
				}

				var connectorSetting = hex as CampaignConnectorSettings;
				if (connectorSetting != null)
				{
					if (string.IsNullOrEmpty (connectorSetting.MissionId))
					{
						throw new Exception (string.Format ("mission not set for connector '{0}' {1}", connectorSetting.Id, connectorSetting.GetCoord ()));
					}
				}

				var rewardSetting = hex as CampaignRewardSettings;
				if (rewardSetting != null)
				{
					if (string.IsNullOrEmpty (rewardSetting.MissionId))
					{
						throw new Exception (string.Format ("mission not set for reward '{0}' {1}", rewardSetting.Id, rewardSetting.GetCoord ()));
					}
				}

				// Connectors may share ids; every other hex id must be unique.
				if (ids.Contains (hex.Id) && (hex as CampaignConnectorSettings == null))
				{
					throw new Exception (string.Format ("several hexes with same id '{0}'", hex.Id));
				}
				ids.Add (hex.Id);
			}
		}
	}
}
