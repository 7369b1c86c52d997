/*
 * Fills a chest reward panel from chest settings. It shows the hard and soft currency amounts, the
 * free repair and free opponent-avoid counts, and a localized reward line. That line is built from
 * the chest duration converted by SecondsToDays.
 */
using Data;
using Data.StarterPack;
using System;
using UnityEngine;
using Utils.Localization;
using Zenject;
using Text = UnityEngine.UI.Text;

namespace UI
{
    public class ChestPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _permanentHardCurrencyReward;

        [SerializeField]
        private Text _permanentSoftCurrencyReward;

        [SerializeField]
        private Text _hardCurrencyReward;

        [SerializeField]
        private Text _softCurrencyReward;

        [SerializeField]
        private Text _freeRepairs;

        [SerializeField]
        private Text _freeRerols;

        [SerializeField]
        private Text _rewardOptions;

        [Inject]
        private Localizer _localizer;

        public void SetChest(ChestSettings chestSettings)
        {
            // The two permanent currency texts are optional and skipped when unassigned. Every
            // other text and the localizer must be set.
            if (_permanentHardCurrencyReward != null)
            {
                _permanentHardCurrencyReward.text = chestSettings.HardCurrency.ToString();
            }
            if (_permanentSoftCurrencyReward != null)
            {
                _permanentSoftCurrencyReward.text = chestSettings.SoftCurrency.ToString();
            }

            _hardCurrencyReward.text = chestSettings.HardCurrency.ToString();
            _softCurrencyReward.text = chestSettings.SoftCurrency.ToString();
            _freeRepairs.text = chestSettings.FreeRepairsCount.ToString();
            _freeRerols.text = chestSettings.FreeOpponentsAvoidCount.ToString();
            // The converted day count is passed as the argument for the %SP_CHEST_REWARD%
            // localization key.
            _rewardOptions.text = _localizer.Convert("%SP_CHEST_REWARD%", Utils.StringUtil.SecondsToDays(chestSettings.Duration));
        }
    }
}
