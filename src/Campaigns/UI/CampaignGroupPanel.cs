/*
 * Builds one campaign sector. For a group id it fetches the current campaign, instantiates its
 * hexes into the grid and sizes the grid to fit them. It shows a lock overlay when the campaign is
 * completed or not yet available. It rebuilds when a group-changed event names its group, and when
 * a level change makes a level-locked campaign available. Subscriptions made in Start are removed
 * in OnDestroy.
 */
using System.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace Campaigns.UI
{
    using Campaign;

    public class CampaignGroupPanel : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _grid;

        [SerializeField]
        private GameObject _hexPrefab;

        [SerializeField]
        private GameObject _missionHexPrefab;

        [SerializeField]
        private GameObject _hexConnectorPrefab;

        [SerializeField]
        private GameObject _hexConnectorLockPrefab;

        [SerializeField]
        private GameObject _hexCornerPrefab;

        [SerializeField]
        private GameObject _hexCornerLockPrefab;

        [SerializeField]
        private GameObject _lock;

        [SerializeField]
        private Text _lockText;

        [Inject]
        private Data.PlayerData _playerData;

        [Inject]
        private CampaignService _campaignService;

        [Inject]
        private PopupManager _popupManager;

        [Inject]
        private Localizer _localizer;

        private Campaign _campaignObject;
        private System.Collections.Generic.List<global::Campaign.Settings.CampaignHexSettings> _campaignHexSettings;
        private bool _lockedByLevel;
        private string _groupId;

        private void Start()
        {
            EventManager.Attach<CampaignGroupChanged>(OnCampaignGroupChanged);

            _playerData.PlayerLevelChanged += PlayerLevelChanged;
        }

        private void OnDestroy()
        {
            EventManager.Detach<CampaignGroupChanged>(OnCampaignGroupChanged);

            _playerData.PlayerLevelChanged -= PlayerLevelChanged;
        }

        private void OnCampaignGroupChanged(CampaignGroupChanged e)
        {
            // Events for other groups are ignored.
            if (e.GroupId == _groupId)
            {
                Init(e.GroupId);
            }
        }

        public void Init(string groupId)
        {
            _groupId = groupId;
            _lockedByLevel = false;

            _campaignObject = _campaignService.GetCurrentCampaign(_groupId);
            // The clear runs before the completed check, so it also applies when the panel is only
            // locked as completed.
            _campaignService.ClearGroupHexes(_campaignObject.Settings.GroupId);

            if (_campaignObject.CampaignData.IsCompleted)
            {
                LockCompleted();
                return;
            }

            // Sorting rows descending, then columns ascending, makes the last entry a hex with the
            // smallest row number, and that hex sets the grid height.
            _campaignHexSettings = _campaignObject.Settings
                .GetHexSettings()
                .OrderByDescending(x => x.Row)
                .ThenBy(x => x.Column)
                .ToList();
            _campaignObject.InstantiateAll(_grid, _hexPrefab, _missionHexPrefab, _hexConnectorPrefab, _hexConnectorLockPrefab, _hexCornerPrefab, _hexCornerLockPrefab, true);

            if (_campaignHexSettings.Count > 0)
            {
                var lastSettings = _campaignHexSettings.Last();
                var height = Mathf.Abs(new HexCoord(lastSettings.Column, lastSettings.Row).Position().y * SimpleHex.Size) + SimpleHex.Size * 1.5f;
                // Rounds to the nearest quarter unit: 123.37 becomes 493.48, rounds to 493, and
                // ends as 123.25.
                height = Mathf.RoundToInt(height * 4f) / 4f;
                var gridSize = _grid.sizeDelta;
                gridSize.y = height;
                _grid.sizeDelta = gridSize;
            }

            // Available campaigns hide the lock; otherwise the panel is locked by level.
            if (_campaignObject.IsAvailable)
            {
                _lock.SetActive(false);
                return;
            }

            LockByLevel();
        }

        private void PlayerLevelChanged()
        {
            // Rebuilds only once the campaign the level lock was set for has become available.
            if (_lockedByLevel && _campaignObject != null && _campaignObject.IsAvailable)
            {
                Init(_groupId);
            }
        }

        private void LockCompleted()
        {
            _lockText.text = _localizer.Convert("%SECTOR_CLEAR%");
            _lock.SetActive(true);
        }

        private void LockByLevel()
        {
            // The campaign's minimum level is passed into the localized message.
            _lockText.text = _localizer.Convert("%CAMPAIGN_UNAVAILABLE%", _campaignObject.Settings.MinLevel);
            _lock.SetActive(true);
            _lockedByLevel = true;
        }
    }
}
