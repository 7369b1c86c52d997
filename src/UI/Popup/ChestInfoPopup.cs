/*
 * Extends the opened-chest popup with a localized description and a line showing the chest's
 * duration in days.
 */
using Data.SpecialOffer;
using UI.Labels;

using UnityEngine;

using Utils.Localization;

using Zenject;


namespace UI.Popup
{
    public class ChestInfoPopup : ChestOpenedPopup
    {
        [SerializeField]
        private HighLightedLabel _description;
        [SerializeField]
        private HighLightedLabel _daysInfoText;

        [Inject]
        private Localizer _localizer;

        public override void SetChestSettings(ChestSettings chestSettings)
        {
            base.SetChestSettings(chestSettings);
            // Duration is taken as seconds, and Days keeps only whole days: 172800 seconds shows
            // 2, and 129600 seconds shows 1.
            System.TimeSpan ts = new System.TimeSpan(0, 0, chestSettings.Duration);
            _daysInfoText.SetText(_localizer.Convert("%CHEST_INFO_DAYS%", ts.Days));
            _description.SetText(_localizer.Convert(chestSettings.DescriptionId));
        }
    }
}
