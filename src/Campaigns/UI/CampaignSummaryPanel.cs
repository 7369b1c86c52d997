/*
 * Shows the soft currency, hard currency and experience totals for one campaign, plus the icon of
 * the first module among its rewards. SetCampaignSettings fills every field from the campaign
 * service. The panel calls it again whenever the service reports a reward taken for the campaign
 * it currently shows.
 */
using Campaign.Settings;
using Data;
using ShipBuilding.Modules;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace Campaigns.UI
{
    using Campaign;

    public class CampaignSummaryPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _summarySoftCurrency;

        [SerializeField]
        private Text _summaryHardCurrency;

        [SerializeField]
        private Text _summaryExpierence;

        [SerializeField]
        private ModuleIcon _module;

        [Inject]
        private CampaignService _campaignService;

        private void Awake()
        {
            // Subscribed for the object's lifetime and removed in OnDestroy.
            _campaignService.RewardTaken += OnRewardTaken;
        }

        private void OnDestroy()
        {
            _campaignService.RewardTaken -= OnRewardTaken;
        }

        private void OnRewardTaken(string campaign, string reward)
        {
            // Rewards from other campaigns leave the panel unchanged.
            if (campaign != CampaignSettings.Id)
            {
                return;
            }

            SetCampaignSettings(CampaignSettings);
        }

        public CampaignSettings CampaignSettings { get; private set; }

        public void SetCampaignSettings(CampaignSettings campaignSettings)
        {
            CampaignSettings = campaignSettings;

            _summarySoftCurrency.text = _campaignService.GetSummarySoftCurrency(campaignSettings).ToString();
            _summaryHardCurrency.text = _campaignService.GetSummaryHardCurrency(campaignSettings).ToString();
            _summaryExpierence.text = _campaignService.GetSummaryExperience(campaignSettings).ToString();

            var module = _campaignService.GetFirstModuleInRewards(campaignSettings);
            // The module prefab is looked up only when a module id exists; otherwise the icon
            // object is hidden.
            if (!string.IsNullOrEmpty(module))
            {
                var modulePrefab = CustomScriptableObject<ModuleDatabase>.Instance.GetModulePrefab(module);
                _module.SetModule(modulePrefab);
            }

            _module.gameObject.SetActive(!string.IsNullOrEmpty(module));
        }
    }
}
