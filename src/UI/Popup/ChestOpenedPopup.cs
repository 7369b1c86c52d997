/*
 * Fills in the soft and hard currency plates of a chest reward popup, from either a starter pack's
 * chest or a special-offer chest. Each plate is shown only when its amount is positive, and each
 * amount is formatted by TextNumberDotDivider.
 */
using Data.StarterPack;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class ChestOpenedPopup : Popup
    {
        [SerializeField] private Text _softCount;
        [SerializeField] private Text _hardCount;
        [SerializeField] private GameObject _softPlate;
        [SerializeField] private GameObject _hardPlate;
        
        public void SetStarterPackSettings(StarterPackSettings starterPackSettings)
        {
            // Only the starter-pack path marks the modal window active, while SetChestSettings
            // leaves that state as it is.
            PlayerMenu.SetModalWindowActive(true);
            _softPlate.SetActive(starterPackSettings.Chest.SoftCurrency > 0);
            _hardPlate.SetActive(starterPackSettings.Chest.HardCurrency > 0);
            // The text is written even when its plate is hidden, so a zero amount is set but not
            // seen.
            _softCount.text = TextNumberDotDivider.Convert(starterPackSettings.Chest.SoftCurrency.ToString());
            _hardCount.text = TextNumberDotDivider.Convert(starterPackSettings.Chest.HardCurrency.ToString());
        }

        /// <summary>
        /// Shows what the chest gives; a plate is shown only for a positive amount.
        /// </summary>
        public virtual void SetChestSettings(Data.SpecialOffer.ChestSettings chestSettings)
        {
            _softPlate.SetActive(chestSettings.SoftCurrency > 0);
            _hardPlate.SetActive(chestSettings.HardCurrency > 0);
            _softCount.text = TextNumberDotDivider.Convert(chestSettings.SoftCurrency.ToString());
            _hardCount.text = TextNumberDotDivider.Convert(chestSettings.HardCurrency.ToString());
        }
    }
}
