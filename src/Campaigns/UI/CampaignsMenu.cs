/*
 * Campaign map screen that lays out one sector panel per campaign group side by side and pages
 * between them. Awake reads the groups and builds the sectors. Start forces a layout pass,
 * measures the page distance and jumps to the sector of the last played campaign, or to the first
 * one. Select drives everything that depends on the current page: the name plate, summary panel,
 * arrows, page bubbles, parallax source and slide animation. A group-changed event also selects
 * that group's page.
 */
using System.Linq;
using DG.Tweening;
using UI;
using UI.Controls;
using UI.Helpers;
using UI.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace Campaigns.UI
{
    using System.Collections.Generic;
    using Campaign;

    public class CampaignsMenu : MonoBehaviour
    {
        [SerializeField]
        private CampaignSummaryPanel _campaignSummaryPanel;

        [SerializeField]
        private GameObject _campaignSectorPrefab;

        [SerializeField]
        private ScrollRectsSynchronizer _backgroundParallax;

        [SerializeField]
        private PageBubbles _pageBubbles;

        [SerializeField]
        private RectTransform _sectorsView;

        [SerializeField]
        private RectTransform _sectorsContent;

        [SerializeField]
        private Text _campaignNameText;

        [SerializeField]
        private Text _campaignSector;

        [SerializeField]
        private Text _currentShipName;

        [SerializeField]
        private Button _prevButton;

        [SerializeField]
        private Button _nextButton;

        [Inject]
        private DiContainer _instantiator;

        [Inject]
        private CampaignService _campaignService;

        [Inject]
        private Localizer _localizer;

        [Inject]
        private Shipyard _shipyard;

        /// <summary>
        /// Sector panels in the same order as _groups, so an index into one matches the other.
        /// </summary>
        private List<CampaignGroupPanel> _sectors;
        private List<string> _groups;
        private int _currentIndex;
        /// <summary>
        /// Distance between neighbouring pages: the view width plus the layout spacing, set in
        /// Start.
        /// </summary>
        private float _sectorsDistance;
        private Vector2 _initialPos;
        private HorizontalLayoutGroup _sectorsLayout;

        private void Awake()
        {
            _sectorsLayout = _sectorsContent.GetComponent<HorizontalLayoutGroup>();

            EventManager.Attach<CampaignGroupChanged>(OnCampaignGroupChanged);

            _groups = _campaignService.Groups.ToList();

            InitSectors();

            _nextButton.onClick.AddListener(Next);
            _prevButton.onClick.AddListener(Prev);
        }

        private void Start()
        {
            // Forces the layout now so the view width read below is final.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            _sectorsDistance = _sectorsView.rect.width + _sectorsLayout.spacing;
            _initialPos = new Vector2(_sectorsContent.anchoredPosition.x, 0f);

            var index = 0;
            // The last played campaign is reset after its group's page is chosen, so it is used
            // only once.
            if (_campaignService.LastPlayedCampaign != null)
            {
                var campaignSettings = _campaignService.GetCampaignSettings(_campaignService.LastPlayedCampaign);
                index = _groups.IndexOf(campaignSettings.GroupId);
                _campaignService.ResetLastPlayedCampaign();
            }

            Select(index);

            _campaignService.ShowCampaignGuideIfNeed(2);
        }

        private void OnEnable()
        {
            // Awake has already filled _groups, and _currentIndex is still 0 on the first enable,
            // so the summary shows the first group.
            UpdateShipInfo();
            UpdateInfoPanel();
        }

        private void OnDestroy()
        {
            EventManager.Detach<CampaignGroupChanged>(OnCampaignGroupChanged);
        }

        private void UpdateShipInfo()
        {
            var slotData = _shipyard.GetSlotData(_shipyard.CurrentActiveSlot);

            // An empty or missing main blueprint shows the empty-slot text instead of a ship name.
            if (string.IsNullOrEmpty(slotData?.main))
            {
                _currentShipName.text = _localizer.Convert("%SLOT_EMPTY%");
                return;
            }

            var blueprint = Data.CustomScriptableObject<Data.BlueprintDatabase>.Instance.GetMainBlueprint(slotData);
            _currentShipName.text = BehaviourSingleton<Localizer>.Instance.Convert(blueprint.bpName);
        }

        private void OnCampaignGroupChanged(CampaignGroupChanged e)
        {
            Select(_groups.IndexOf(e.GroupId));
        }

        private void InitSectors()
        {
            _sectors = new List<CampaignGroupPanel>();
            foreach (var groupId in _campaignService.Groups)
            {
                // Created through the DI container so the panel's injected fields are filled
                // before Init.
                var sector = _instantiator.InstantiatePrefabForComponent<CampaignGroupPanel>(_campaignSectorPrefab);
                // Each sector is as wide as the visible view, so one page fills it.
                sector.GetComponent<LayoutElement>().preferredWidth = _sectorsView.rect.width;
                sector.Init(groupId);
                var sectorTransform = sector.GetComponent<RectTransform>();
                sectorTransform.SetParent(_sectorsContent);
                // SetParent keeps the world transform by default, which can change the local
                // scale, so the scale is reset to one.
                sectorTransform.localScale = Vector3.one;
                _sectors.Add(sector);
                _pageBubbles.AddBubble();
            }
        }

        private void Select(int i)
        {
            _currentIndex = i;
            UpdatePlate();
            UpdateButtons();
            UpdateInfoPanel();

            // The selected sector's scroll view becomes the source the background parallax
            // follows.
            var rect = _sectors[i].GetComponentInChildren<ScrollRect>();
            _backgroundParallax.SetMainScrollRect(rect);
            _pageBubbles.SetActive(i);

            DOTween.Kill(_sectorsContent);
            // Example: with a view 800 wide and spacing 20, the distance is 820, so page 2 slides
            // the content to 1640 left of its starting x.
            _sectorsContent.DOAnchorPos(Vector2.left * _sectorsDistance * i + _initialPos, 0.75f).SetEase(Ease.InOutQuad).Play();
        }

        private void UpdateButtons()
        {
            // Next is usable only while another page exists, and Prev only after the first page.
            _nextButton.interactable = _currentIndex + 1 < _groups.Count;
            _prevButton.interactable = _currentIndex > 0;
        }

        private void UpdatePlate()
        {
            var campaign = _campaignService.GetCurrentCampaign(_groups[_currentIndex]);
            _campaignNameText.text = _localizer.Convert(campaign.Settings.NameId);
            _campaignSector.text = _localizer.Convert(campaign.Settings.SectorId);
            _campaignSummaryPanel.SetCampaignSettings(campaign.Settings);
        }

        private void UpdateInfoPanel()
        {
            var campaign = _campaignService.GetCurrentCampaign(_groups[_currentIndex]);
            _campaignSummaryPanel.SetCampaignSettings(campaign.Settings);
        }

        private void Next()
        {
            if (_currentIndex + 1 >= _groups.Count)
            {
                return;
            }

            Select(_currentIndex + 1);
        }

        private void Prev()
        {
            if (_currentIndex <= 0)
            {
                return;
            }

            Select(_currentIndex - 1);
        }

        public void GoBackToYard()
        {
            NonPersistentSingleton<PlayerMenu>.Instance.GoToShipyard();
        }
    }
}
