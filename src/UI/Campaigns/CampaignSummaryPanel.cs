/*
 * Shows a campaign's summed soft currency, hard currency and experience, plus an icon for the
 * first module among its rewards, all read from the injected campaign service. It stays subscribed
 * to the service's reward-taken event from Awake until OnDestroy. It redraws itself when a reward
 * of the campaign it currently shows is taken.
 */
using Campaign;
using Campaign.Settings;
using Data;
using ShipBuilding.Modules;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Campaigns {
	public class CampaignSummaryPanel : MonoBehaviour {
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

        public CampaignSettings CampaignSettings { get; private set; }

        private void Awake() {
            _campaignService.RewardTaken += OnRewardTaken;
        }

        private void OnDestroy() {
            _campaignService.RewardTaken -= OnRewardTaken;
        }

        private void OnRewardTaken(string campaign, string reward) {
            // Expects SetCampaignSettings to have been called first, since it compares against the
            // stored settings.
            if (campaign != CampaignSettings.Id) return;
            SetCampaignSettings(CampaignSettings);
        }
        
        public void SetCampaignSettings(CampaignSettings campaignSettings) {
	        CampaignSettings = campaignSettings;
	        _summarySoftCurrency.text = _campaignService.GetSummarySoftCurrency(campaignSettings).ToString();
	        _summaryHardCurrency.text = _campaignService.GetSummaryHardCurrency(campaignSettings).ToString();
	        _summaryExpierence.text = _campaignService.GetSummaryExperience(campaignSettings).ToString();
	        var module = _campaignService.GetFirstModuleInRewards(campaignSettings);
	        if (!string.IsNullOrEmpty(module)) {
		        var moduleData = CustomScriptableObject<ModuleDatabase>.Instance.GetModulePrefab(module);
		        _module.SetModule(moduleData);
	        }
	        // With no module reward the icon is hidden, keeping whatever module it last showed.
	        _module.gameObject.SetActive(!string.IsNullOrEmpty(module));
        }
	}
}
