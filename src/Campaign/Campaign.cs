/*
 * Builds one campaign's hex map and handles clicks on its mission and reward buttons, using
 * settings that Unity serializes on this ScriptableObject. InstantiateAll destroys the previous
 * views, spawns the connector, mission and reward views through the Zenject instantiator, and
 * sorts them with the button comparer. It can then call UpdateGrid, which hands this campaign's
 * action records to every view. Progress comes from the PlayerData singleton's campaign entry with
 * a matching Id. A mission click passes several checks before a battle starts and the scene
 * changes, while a completed reward triggers a completion check and a grid refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign.Data;
using Campaign.Settings;
using Data;
using Newtonsoft.Json;
using UI;
using Campaigns.UI;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Campaign {
    public class Campaign : ScriptableObject {
        [Inject] private IInstantiator _instantiator;

        [SerializeField]
        private CampaignSettings _settings = new CampaignSettings();

        /// <summary>
        /// Optional bindings: each of these fields stays null when the container provides none.
        /// </summary>
        [Inject(Optional = true)] private PopupManager _popupManager;
        [Inject(Optional = true)] private PlayerData _playerData;
        [Inject(Optional = true)] private CampaignService _campaignService;
        [Inject(Optional = true)] private BattleManager _battleManager;
        [Inject(Optional = true)] private Shipyard _shipyard;

        public CampaignSettings Settings {
            // Recreates empty settings when the field is null, so the list properties and JSON
            // methods below get an object.
            get => _settings ?? (_settings = new CampaignSettings());
        }

        /// <summary>
        /// Compares levels inclusively; for example, with MinLevel 5 a level-5 player already has
        /// access.
        /// </summary>
        public bool IsAvailable => _settings.MinLevel <= _playerData.PlayerLevel;
        
        /// <summary>
        /// Starts with a no-op handler, so the event can be invoked without a null check.
        /// </summary>
        public event Action<Campaign> CampaignDataChanged = campaign => { };

        private List<CampaignMissionSettings> MissionSettingsList => Settings.Missions;
        private List<CampaignRewardSettings> RewardSettingsList => Settings.Rewards;
        private List<CampaignConnectorSettings> ConnectorSettingsList => Settings.Connectors;
        /// <summary>
        /// Tracks every spawned view so that ClearHexes can destroy them and UpdateGrid can refresh
        /// them.
        /// </summary>
        private List<AbstractCampaignActionButton> AllHexes { get; } = new List<AbstractCampaignActionButton>();

        /// <summary>
        /// Looked up again on every access from the global singleton, not from the injected
        /// _playerData; yields null when no entry carries this settings Id.
        /// </summary>
        public CampaignData CampaignData => Singleton<PlayerData>.Instance.Campaigns.FirstOrDefault(c => c.Id == Settings.Id);

        /// <summary>
        /// Returns the record for id and appends a new one holding only the Id when none exists, so
        /// later lookups reach the same object.
        /// </summary>
        private CampaignActionData GetHexData(string id) {
            var hexData = CampaignData.Actions.FirstOrDefault(x => x.Id == id);

            if (hexData == null) {
                hexData = new CampaignActionData {Id = id};
                CampaignData.Actions.Add(hexData);
            }

            return hexData;
        }

        public string SerializeToJson() {
            return JsonUtility.ToJson(Settings, true);
        }

        public void DeserializeFromJson(string json) {
            // Overwrites fields on the existing Settings instance instead of replacing it.
            JsonUtility.FromJsonOverwrite(json, Settings);
        }

        public void SetSettings(CampaignSettings settings) {
            // Null is accepted here; the Settings getter then substitutes empty settings.
            _settings = settings;
        }

        private SimpleHex InstantiateHex(RectTransform grid, GameObject prefab) {
            var hex = _instantiator.InstantiatePrefabForComponent<SimpleHex>(prefab);
            hex.SetGrid(grid);
            return hex;
        }

        public void InstantiateAll(
            RectTransform grid,
            GameObject hexPrefab,
            GameObject missionHexPrefab,
            GameObject connectorPrefab,
            GameObject connectorLockPrefab,
            GameObject cornerPrefab,
            GameObject cornerLockPrefab,
            bool updateGrid = true) {
            // Clears the earlier views first, so calling this again does not stack duplicate
            // hexes.
            ClearHexes();

            foreach (var connectorSettings in ConnectorSettingsList) {
                GameObject prefab;

                // Connectors pick a straight or corner prefab, each with a lock variant.
                if (connectorSettings.IsStraight) {
                    prefab = connectorSettings.WithLock ? connectorLockPrefab : connectorPrefab;
                } else {
                    prefab = connectorSettings.WithLock ? cornerLockPrefab : cornerPrefab;
                }

                var connectorHex = InstantiateHex(grid, prefab);
                var connectorView = _instantiator.InstantiateComponent<CampaignConnectorView>(connectorHex.gameObject);
                connectorView.Init(this, connectorSettings);
                AllHexes.Add(connectorView);
            }

            // Mission labels count from 1 in settings order, so the third mission shows "3"
            // whatever its place after sorting.
            var missionNumber = 1;
            foreach (var missionSettings in MissionSettingsList) {
                var missionHex = InstantiateHex(grid, missionHexPrefab);
                var missionView = _instantiator.InstantiateComponent<CampaignMissionButton>(missionHex.gameObject);
                missionView.Init(this, missionSettings);
                missionView.MissionClicked += OnMissionClick;
                missionView.Text = missionNumber.ToString();
                missionNumber++;
                AllHexes.Add(missionView);
            }

            foreach (var rewardSettings in RewardSettingsList) {
                var rewardHex = InstantiateHex(grid, hexPrefab);
                var rewardView = _instantiator.InstantiateComponent<CampaignRewardButton>(rewardHex.gameObject);
                rewardView.Init(this, rewardSettings);
                rewardView.RewardClicked += OnRewardClick;
                AllHexes.Add(rewardView);
            }

            AllHexes.Sort(new AbstractCampaignActionButton.CampaignActionButtonComparer());

            // Callers pass false to build the views without fetching progress yet.
            if (updateGrid) {
                UpdateGrid();
            }
        }

        public void ClearHexes() {
            foreach (var h in AllHexes) {
                // Unity's overloaded null check also skips views already destroyed elsewhere.
                if (h != null && h.gameObject != null) {
                    UnityEngine.Object.Destroy(h.gameObject);
                }
            }

            AllHexes.Clear();
        }

        private void OnMissionClick(CampaignMissionButton button) {
            // Ignores the click unless the button has settings, the player meets the campaign
            // level and the button reports itself available.
            if (button.Settings == null || !IsAvailable || !button.IsAvailable)
                return;

            // A null next mission shows the pilots-hired popup and stops.
            var missionId = _campaignService.GetNextMission(CampaignData.Id, button.Settings.Id);
            if (missionId == null) {
                _popupManager.ShowPilotsHiredPopup();
                return;
            }

            // Any repair time left on the active slot blocks the start, and the popup comes from
            // the PopupManager singleton.
            if (_shipyard.GetTimeToRepair(_shipyard.CurrentActiveSlot) > 0f ) {
                BehaviourSingleton<PopupManager>.Instance.ShowNeedToRepairPopup();
                return;
            }

            // An empty or unready slot shows a warning, and other statuses fall through.
            switch (_shipyard.CurrentShipReadyStatus) {
                case Shipyard.SlotReadyStatus.SlotIsEmpty:
                    _popupManager.ShowWarningPopup("", "%CM_IF_NO_SHIP%", "OK");
                    return;
                case Shipyard.SlotReadyStatus.NotReady:
                    _popupManager.ShowWarningPopup("", "%CM_IF_NOT_READY%", "OK");
                    return;
            }

            // Records the mission start, passes the active slot to the battle manager, then closes
            // the doors and loads the preparation scene.
            _campaignService.StartMission(_settings.Id, button.Settings.Id);
            _battleManager.GoToBattleMission(_shipyard.CurrentActiveSlot);
            BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("PrepareMission");
        }

        private void OnRewardClick(CampaignRewardButton button) {
          if (button.Settings == null || !IsAvailable || !button.IsAvailable)
              return;
          // Runs only when the service calls back, so the state is written first, then read by
          // CheckCompletion, then shown by UpdateGrid.
          _campaignService.TakeReward(Settings.Id, button.Settings.Id, () => {
            GetHexData(button.Settings.Id).State = CampaignActionState.Completed;
            CheckCompletion();
            UpdateGrid();
          });
        }

        private void CheckCompletion() {
            // Once the flag is set, the check is skipped, so the group event goes out only on the
            // first completion.
            if (CampaignData.IsCompleted) return;

            // Every reward must be recorded as completed, so one not yet recorded counts as
            // unfinished; of the missions, those recorded in CampaignData.Actions are checked.
            var isCompleted = RewardSettingsList.All(x => CampaignData.Actions.Any(a => a.Id == x.Id && a.IsCompleted)) && CampaignData.Actions.All(x => x.IsCompleted);

            if (isCompleted) {
                CampaignData.IsCompleted = true;
                EventManager.Send(new CampaignGroupChanged(Settings.GroupId));
            }
        }

        public void UpdateGrid() {
            // Reads the campaign entry once instead of repeating the singleton lookup for each
            // hex.
            var campaignData = CampaignData;
            foreach (var h in AllHexes) {
                h.FetchData(campaignData.Actions);
            }
        }

        private void Save() {
            // Uses the key "Campaign" plus the Id, so Id "c1" becomes "Campaignc1", and serializes
            // the data with Newtonsoft rather than JsonUtility.
            PlayerPrefs.SetString("Campaign" + Settings.Id, JsonConvert.SerializeObject(CampaignData));
            PlayerPrefs.Save();
        }
    }
}
