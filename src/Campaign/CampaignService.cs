/*
 * Keeps campaign progress in player data in step with the server and tracks the one mission in
 * progress. StartMission records the mission and campaign, and CompleteMission or AbortMission
 * must clear them before another start; completion sends the result to the server and merges the
 * returned campaign data. Reward sums and availability checks read completion flags from the
 * player's campaign actions. Grouped Campaign objects are built at Initialize when a local config
 * is used, or on ConfigApplied otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign.Data;
using Campaign.Settings;
using Data;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Campaign
{
	public class CampaignService : IInitializable, IDisposable
	{
		[Inject]
		global::Settings _settings;
		[Inject]
		DiContainer _instantiator;
		[Inject]
		ServerManager _serverManager;
		[Inject]
		PlayerData _playerData;
		[Inject]
		Shipyard _shipyard;

		/// <summary>
		/// Campaign objects keyed by settings GroupId, each list in settings order; null until
		/// InitializeCampaigns runs, so Groups and the group methods throw before then.
		/// </summary>
		IDictionary<string, List<Campaign>> _campaigns;

		public string LastPlayedCampaign { get; private set; }
		public string CurrentMission { get; private set; }
		
		/// <summary>
		/// Set and cleared together with CurrentMission, whereas LastPlayedCampaign outlives the
		/// mission and is cleared only by ResetLastPlayedCampaign.
		/// </summary>
		string CurrentCampaign { get; set; }

		/// <summary>
		/// Raised with the campaign id and the reward id once a taken reward is applied and marked completed.
		/// </summary>
		public event Action<string, string> RewardTaken = (campaign, reward) => { };

		public void SetCampaignData(IEnumerable<Data.CampaignData> campaigns)
		{
			foreach (var campaign in campaigns)
				SetCampaignData(campaign);
		}

		
		/// <summary>
		/// Merges one campaign into the player's list by Id: a match is replaced in place,
		/// otherwise it is appended; null is ignored, so a callback without data changes nothing.
		/// </summary>
		void SetCampaignData(Data.CampaignData campaignData)
		{
			if (campaignData == null)
				return;
		
			var campaigns = _playerData.Campaigns;
			var index = campaigns.FindIndex(c => c.Id == campaignData.Id);
		
			if (index >= 0)
				campaigns[index] = campaignData;
			else
				campaigns.Add(campaignData);
		}

		public void ResetLastPlayedCampaign() {
			LastPlayedCampaign = null;
		}

		public void StartMission(string campaignId, string missionId)
		{
			if (CurrentMission != null)
				throw new Exception($"Cant start mission {missionId}. Last mission was not ended");
			
			CurrentMission = missionId;
			CurrentCampaign = campaignId;
			LastPlayedCampaign = campaignId;
			
			Debug.Log($"CampaignService: start mission {missionId}");
		}

		public void CompleteMission(bool win)
		{
			Debug.Log($"CampaignService: completing mission {CurrentMission}");
			CompleteMission(CurrentMission, win);
		}
		
		public void AbortMission()
		{
			Debug.Log($"CampaignService: aborting mission {CurrentMission}");
			AbortMission(CurrentMission);
		}
		
		/// <summary>
		/// The load popup stays up until the server callback runs; level, experience and both
		/// currencies are overwritten with the server's values before onComplete and RewardTaken
		/// fire, so their handlers see the new totals.
		/// </summary>
		public void TakeReward(string campaignId, string rewardId, Action onComplete)
		{
			PopupManager.Instance.ShowLoadPopup();
			
			_serverManager.TakeCampaignReward(campaignId, rewardId, result =>
			{
				Debug.Log($"TakeRewardResult: {result}");

				_playerData.PlayerLevel		= result.Level;
				_playerData.PlayerExperience= result.Experience;
				_playerData.HardCurrency	= result.Hard;
				_playerData.SoftCurrency	= result.Soft;
				
				PopupManager.Instance.HideLoadPopup();
				onComplete?.Invoke();
				RewardTaken(campaignId, rewardId);
			});
		}

		/// <summary>
		/// The sums count only the rewards not yet taken, so they shrink as rewards are taken.
		/// </summary>
		public int GetSummarySoftCurrency(CampaignSettings campaign)
		{
			return GetRewardsLeft(campaign).Sum(r => r.SoftCurrency);
		}

		public int GetSummaryHardCurrency(CampaignSettings campaign)
		{
			return GetRewardsLeft(campaign).Sum(r => r.HardCurrency);
		}

		public int GetSummaryExperience(CampaignSettings campaign)
		{
			return GetRewardsLeft(campaign).Sum(r => r.Experience);
		}

		/// <summary>
		/// The pilot part of the first reward not yet taken that has one, as a module id; null when none has.
		/// </summary>
		public string GetFirstModuleInRewards(CampaignSettings campaign)
		{
			return GetRewardsLeft(campaign).Select(r => r.PilotPartId).FirstOrDefault(id => !string.IsNullOrEmpty(id));
		}

		/// <summary>
		/// Reward ids are looked up among the campaign's actions, so a reward counts as taken once
		/// the action with its id is completed; with no player data for the campaign every reward
		/// is left.
		/// </summary>
		IEnumerable<CampaignRewardSettings> GetRewardsLeft(CampaignSettings campaign)
		{
			return campaign.Rewards.Where(r => !IsMissionCompleted(campaign.Id, r.Id));
		}

		public bool IsMissionCompleted(string campaignId, string id)
		{
			var campaign = GetCampaignData(campaignId);
			if (campaign == null)
				return false;

			var action = campaign.Actions.FirstOrDefault(a => a.Id == id);
			return action != null && action.IsCompleted;
		}
		
		public bool IsMissionAvailable(string campaignId, string id)
		{
			var campaign = GetCampaignData(campaignId);
			if (campaign == null)
				return false;

			var action = campaign.Actions.FirstOrDefault(a => a.Id == id);
			return action != null && action.State == CampaignActionState.Available;
		}

		/// <summary>
		/// Example with three missions: the third has index 2, nextIndex 3 exceeds max 2, so the
		/// last mission gives null, as does an unknown campaign.
		/// </summary>
		public string GetNextMission(string campaignId, string id)
		{
			var campaign = GetCampaignSettings(campaignId);
			if (campaign == null)
				return null;

			var mission				= campaign.Missions.FirstOrDefault(a => a.Id == id);
			// An unknown id gives index -1, so nextIndex becomes 0 and the first mission is
			// returned.
			var index               = campaign.Missions.IndexOf(mission);
			var nextIndex           = index + 1;
			var max                 = campaign.Missions.Count() - 1;
			if(nextIndex > max || nextIndex < 0)
				return null;
			return campaign.Missions[nextIndex].Id;
		}

		public CampaignSettings GetCampaignSettings(string id)
		{
			return _settings.Campaigns.FirstOrDefault(c => c.Id == id);
		}

		public CampaignData GetCampaignData(string id)
		{
			return _playerData.Campaigns.FirstOrDefault(c => c.Id == id);
		}
		
		public CampaignMissionSettings GetMissionSettings(string campaignId, string missionId)
		{
			var campaign = GetCampaignSettings(campaignId);
			return campaign.Missions.FirstOrDefault(m => m.Id == missionId);
		}

		/// <summary>
		/// The settings of the mission in progress; null when no mission runs or its campaign is unknown.
		/// </summary>
		public CampaignMissionSettings GetCurrentMissionSettings()
		{
			var campaign = GetCampaignSettings(CurrentCampaign);
			return campaign?.Missions.FirstOrDefault(m => m.Id == CurrentMission);
		}

		/// <summary>
		/// Each call deserializes EnemyData into a new object, with rating zeroed and selling
		/// disabled on it.
		/// </summary>
		public SlotData GetSlotData(CampaignMissionSettings missionSettings)
		{
			var result = Newtonsoft.Json.JsonConvert.DeserializeObject<SlotData>(missionSettings.EnemyData);
			result.rating = 0;
			result.canSell = false;
			return result;
		}
		
		CampaignData GetCampaignForMission(string id)
		{
			return _playerData.Campaigns.FirstOrDefault(c => c.Actions.Exists(a => a.Id == id));
		}
		
		/// <summary>
		/// Mission and campaign are copied first because the callback may run after both are
		/// cleared below; the server still receives CurrentCampaign as it was at call time.
		/// Clearing does not wait for the server, so a new mission can start at once.
		/// </summary>
		void CompleteMission(string id, bool win)
		{
			var lastCurrentMission = CurrentMission;
			var lastCurrentCampaign = CurrentCampaign;
			
			_serverManager.CompleteCampaignMission(CurrentCampaign, id, win, _shipyard.CurrentActiveSlot, data =>
			{
				SetCampaignData(data);
				
				if (win)
					TrackerManager.Instance.SendEvent(TrackEventName.TE_EndCampaignMission, lastCurrentCampaign, lastCurrentMission);
			});
			
			CurrentMission = null;
			CurrentCampaign = null;
		}
		
		void AbortMission(string id)
		{
			CurrentMission = null;
			CurrentCampaign = null;
		}

		public void ShowCampaignGuideIfNeed(int id)
		{
			if (NeedShowGuide(id))
				ShowCampaignGuide(id);
		}
		
		/// <summary>
		/// The campaign with the lowest MinLevel sets the level bar, and First throws if settings
		/// hold no campaigns. Example: with stored value 1 and enough level, id 2 is shown and id 1
		/// is not.
		/// </summary>
		bool NeedShowGuide(int id)
		{
			var campaign = _settings.Campaigns.OrderBy(c => c.MinLevel).First();
			return _playerData.PlayerLevel >= campaign.MinLevel && CampaignGuideShown < id;
		}

		void ShowCampaignGuide(int id)
		{
			switch (id)
			{
				case 1:
					PopupManager.Instance.ShowCampaignGuidePopupB();
					break;
				case 2:
					PopupManager.Instance.ShowCampaignGuidePopupC();
					break;
			}

			CampaignGuideShown = id;
		}

		/// <summary>
		/// Stored in PlayerPrefs with default 0; the setter only ever raises the value, so a guide
		/// once passed stays passed.
		/// </summary>
		int CampaignGuideShown
		{
			get => PlayerPrefs.GetInt("CampaignGuideShown", 0);
			set
			{
				if (value > CampaignGuideShown)
					PlayerPrefs.SetInt("CampaignGuideShown", value);
			}
		}

		List<Campaign> GetCampaigns()
		{
			var result      = new List<Campaign>();
			var settings    = _settings.Campaigns;
			foreach (var setting in settings)
			{
				var campaign = ScriptableObject.CreateInstance<Campaign>();
				campaign.SetSettings(setting);
				_instantiator.Inject(campaign);
				result.Add(campaign);
			}

			return result;
		}

		public ICollection<string> Groups                   => _campaigns.Keys;

		public void ClearGroupHexes(string groupId)
		{
			foreach (var campaign in _campaigns[groupId])
				campaign.ClearHexes();
		}

		/// <summary>
		/// Example: for the campaign at index 2 the one at index 1 is returned; the first campaign
		/// returns itself, and an unknown id gives index -1 and returns null.
		/// </summary>
		public Campaign GetPreviousCampaign(string groupId, string id)
		{
			var campaign = _campaigns[groupId].FirstOrDefault(x => x.Settings.Id == id);
			var index = _campaigns[groupId].IndexOf(campaign);

			return index > 0 ? _campaigns[groupId][index - 1] : campaign;
		}
		
		/// <summary>
		/// The first campaign in the group that is not completed; when all are completed the last
		/// is returned, and an empty group makes Last throw.
		/// </summary>
		public Campaign GetCurrentCampaign(string groupId)
		{
			var campaign = _campaigns[groupId].FirstOrDefault(x => !x.CampaignData.IsCompleted);
			if (campaign == null)
				campaign = _campaigns[groupId].Last();
			return campaign;
		}

		/// <summary>
		/// Mission-start tracking is attached only in the server-config branch.
		/// </summary>
		public void Initialize()
		{
			if (_serverManager.UseLocalConfig)
				InitializeCampaigns();
			else
			{
				EventManager.Attach<ConfigApplied>(OnConfigApplied);
				EventManager.Attach<StartBattleEvent>(OnStartBattle);
			}
		}

		public void Dispose()
		{
			EventManager.Detach<ConfigApplied>(OnConfigApplied);
			EventManager.Detach<StartBattleEvent>(OnStartBattle);
		}

		void OnConfigApplied(ConfigApplied e)
		{
			InitializeCampaigns();
		}

		void OnStartBattle(StartBattleEvent startBattleEvent)
		{
			if (startBattleEvent.IsCampaign)
				TrackerManager.Instance.SendEvent(TrackEventName.TE_StartCampaignMission, CurrentCampaign, CurrentMission);
		}

		void InitializeCampaigns()
		{
			// GroupBy keeps settings order within each group, which GetPreviousCampaign and
			// GetCurrentCampaign rely on.
			_campaigns      = GetCampaigns().GroupBy(x => x.Settings.GroupId)
				.ToDictionary(x => x.Key, y => y.ToList());
		}
	}
}
