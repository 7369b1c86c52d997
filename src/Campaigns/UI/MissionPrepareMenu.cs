/*
 * Pre-battle screen for a campaign mission. Start checks that the service has a current mission
 * with settings and throws otherwise. Init then builds the enemy ship for display, fills in its
 * name, class and recommended level, and turns its module makeup into five slider values. It also
 * fits the camera to the ship and opens the doors before showing the mission's dialogs.
 * StartBattle sends the battle event with both sides' slot data, and AbortMission tells the
 * service and closes the doors into the player menu scene.
 */
using System;
using System.Linq;
using DG.Tweening;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace Campaigns.UI
{
    using Campaign;
    using Data;

    public class MissionPrepareMenu : MonoBehaviour
    {
        [SerializeField]
        private Ship _shipPrefab;
        [SerializeField]
        private Slider _ballistic;
        [SerializeField]
        private Slider _missile;
        [SerializeField]
        private Slider _laser;
        [SerializeField]
        private Slider _armor;
        [SerializeField]
        private Slider _shield;
        [SerializeField]
        private Text _enemyNameText;
        [SerializeField]
        private Text _enemyClassText;
        [SerializeField]
        private Text _recommendedLevel;
        
        [SerializeField]
        private GameObject _loadingGraphic;
        [SerializeField]
        private Button _fightButton;
        [SerializeField]
        private Button _shopButton;
        
        [SerializeField]
        private Camera _camera;

        [Inject]
        private BlueprintDatabase _blueprintDatabase;
        [Inject]
        private CampaignService _campaignService;
        [Inject]
        private Localizer _localizer;
        [Inject]
        private PopupManager _popupManager;

        /// <summary>
        /// The player's slot data, taken from the battle manager's battle slot in Init.
        /// </summary>
        private SlotData _playerData;
        private SlotData _enemyData;
        private Ship _ship;
        private int _rerolls;

        private void Start()
        {
            _rerolls = 0;
            _shopButton.interactable = false;
            if (_campaignService.CurrentMission == null)
            {
                throw new Exception("Mission not exists.");
            }
            var mission = _campaignService.GetCurrentMissionSettings();
            if (mission == null)
            {
                throw new Exception($"Campaign with mission {_campaignService.CurrentMission} is not exists");
            }
            var slotData = _campaignService.GetSlotData(mission);
            Debug.Log($"PostInject: {slotData.playerName}; {slotData.main}");
            Init(slotData, mission);
        }

        private void Init(SlotData enemySlotData, global::Campaign.Settings.CampaignMissionSettings missionSettings)
        {
            _loadingGraphic.SetActive(false);

            var playerSlot = BehaviourSingleton<BattleManager>.Instance.BattleSlot;
            _playerData = BehaviourSingleton<Shipyard>.Instance.GetSlotData(playerSlot);
            _enemyData = enemySlotData;

            // Number of support ships in the enemy fleet, read from the main blueprint; it scales
            // the support ship's module counts below.
            var shipCount = _blueprintDatabase.GetMainBlueprint(enemySlotData).supportShipCount;
            _ship = Instantiate(_shipPrefab);
            _ship.Mods = _enemyData.mods;
            _ship.LoadData(_enemyData.main, true, true);

            _enemyNameText.text = _enemyData.playerName;
            _enemyClassText.text = _localizer.Convert("%CAMPAIGN_ENEMY_SHIP%", _ship.GetName());
            _recommendedLevel.text = _localizer.Convert("%CAMPAIGN_RECOMMENDED_LEVEL%", missionSettings.RecommendedLevel);
            _ship.transform.localPosition = new Vector3(0f, 0f, 0f);
            _ship.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            _ship.IsBeingBuilt = false;
            _ship.HideGrid(true);
            _ship.LoadGraphics(false, false);

            var data = _ship.GetModuleDistributionData();
            var energyCount = data[ModuleCategories.Energy];
            var missileCount = data[ModuleCategories.Missile];
            var ballisticCount = data[ModuleCategories.Ballistic];
            var shieldCount = data[ModuleCategories.Shield];
            var armorCount = data[ModuleCategories.Armor];
            // A support ship is loaded only for counting. Its counts are multiplied by the fleet's
            // support ship count, and the object is destroyed right after. Example: a support ship
            // with 1 shield module and 2 support ships adds 2 to shieldCount.
            if (!string.IsNullOrEmpty(_enemyData.support) && shipCount > 0)
            {
                var supportShip = Instantiate(_shipPrefab);
                supportShip.Mods = 0;
                supportShip.LoadData(_enemyData.support, true, false);
    
                var supportData = supportShip.GetModuleDistributionData();
                energyCount += supportData[ModuleCategories.Energy] * shipCount;
                missileCount += supportData[ModuleCategories.Missile] * shipCount;
                ballisticCount += supportData[ModuleCategories.Ballistic] * shipCount;
                shieldCount += supportData[ModuleCategories.Shield] * shipCount;
                armorCount += supportData[ModuleCategories.Armor] * shipCount;
                Destroy(supportShip.gameObject);
            }
    
            var sum = energyCount + missileCount + ballisticCount + shieldCount + armorCount;
            // Each slider shows a category's share of all counted modules; the multiplication by
            // 1f, or the cast, forces float division.
            var ballistic = 1f * ballisticCount / sum;
            var laser = 1f * energyCount / sum;
            var missile = (float)missileCount / sum;
            var armor = 1f * armorCount / sum;
            // The shield share is weighted five times. Example: energy 2, missile 1, ballistic 3,
            // shield 1 and armor 3 give a sum of 10, so ballistic is 0.3, laser 0.2, missile 0.1,
            // armor 0.3 and shield 0.5.
            var shield = 5f * shieldCount / sum;
    
            _ballistic.value = ballistic;
            _missile.value = missile;
            _laser.value = laser;
            _armor.value = armor;
            _shield.value = shield;

            _fightButton.interactable = true;

            var gridWidth = _ship.GridSize.x;
            var gridHeight = _ship.GridSize.y;
            var aspectRatio = 1f * Screen.width / Screen.height;
            var sizeForWidth = gridWidth / aspectRatio;
            var sizeForHeight = gridHeight * 1f;
            // The view must fit the grid's width at this screen aspect and its height, plus a 20
            // percent margin. Example: a 10 by 8 grid at 16:9 gives 5.625 and 8, so the size is
            // 9.6.
            var orthoSize = Mathf.Max(sizeForWidth, sizeForHeight) * 1.2f;
            var shipHeight = _ship.GridSize.y;
            // The camera sits below centre by a third of the grid height and back on z.
            _camera.transform.position = new Vector3(0, -shipHeight / 3f, -15f);
            _camera.DOOrthoSize(orthoSize, 0.5f).Play();
            BehaviourSingleton<Doors>.Instance.Open();
            _popupManager.ShowDialogs(missionSettings.Phrases);
        }

        /// <summary>
        /// Lets StartBattle send the battle event only once; later presses send nothing.
        /// </summary>
        private bool _canStartBattle = true;
        public void StartBattle()
        {
            if(_canStartBattle)
                EventManager.Send(new StartBattleEvent{EnemyData = _enemyData, PlayerData = _playerData, Rerolls = _rerolls, IsCampaign = true});
            _canStartBattle = false;
        }

        public void AbortMission()
        {
            // The fight button is disabled and the loading graphic shown before the scene change.
            _fightButton.interactable = false;
            _loadingGraphic.SetActive(true);
            _campaignService.AbortMission();
            BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("PlayerMenu");
        }
    }
}
