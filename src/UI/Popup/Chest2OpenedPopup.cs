/*
 * Fills an opened-chest popup from a ChestData: the chest's settings decide which reward plates
 * appear, and the texts show either the settings' currency amounts or the chest's remaining free
 * repairs and opponent avoids.
 */
using System;
using Data;
using Data.StarterPack;
using Services;
using UnityEngine.UI;
using UnityEngine;
using Zenject;

namespace UI.Popup
{
    public class Chest2OpenedPopup : Popup
    {
        [SerializeField]
        private Text _softCount;
        [SerializeField]
        private GameObject _softPlate;

        [SerializeField]
        private Text _hardCount;
        [SerializeField]
        private GameObject _hardPlate;

        [SerializeField]
        private Text _repairsCount;
        [SerializeField]
        private GameObject _repairsPlate;

        [SerializeField]
        private Text _rerollsCount;
        [SerializeField]
        private GameObject _rerollsPlate;

        [Inject]
        private PopupManager _popupManager;

        public void SetChestData(ChestData chestData)
        {
            var chestSettings = AbstractChestsService.FindChestSettings(chestData);

            // A chest with no matching settings is treated as an error rather than shown as an
            // empty popup.
            if (chestSettings == null)
            {
                throw new Exception(string.Format("Purchase settings {0} not exists", chestData.BundleId));
            }

            _softPlate.SetActive(chestSettings.SoftCurrency > 0);
            _softCount.text = TextNumberDotDivider.Convert(chestSettings.SoftCurrency.ToString());

            _hardPlate.SetActive(chestSettings.HardCurrency > 0);
            _hardCount.text = TextNumberDotDivider.Convert(chestSettings.HardCurrency.ToString());

            // Visibility follows the configured total while the number shows what is left, so
            // settings with 3 free repairs and a chest with 0 left still show the plate, reading
            // "0".
            _repairsPlate.SetActive(chestSettings.FreeRepairsCount > 0);
            _repairsCount.text = chestData.FreeRepairsCountLeft.ToString();

            _rerollsPlate.SetActive(chestSettings.FreeOpponentsAvoidCount > 0);
            _rerollsCount.text = chestData.FreeOpponentsAvoidLeft.ToString();
        }
    }
}
