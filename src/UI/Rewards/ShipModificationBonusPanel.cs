/*
 * Shows a modification bonus. The id "TopShip" hides the ship and shows the top-ship image with
 * its own text. Any other id shows the ship with the full-modification image and lets the base
 * panel fill in the rest.
 */
using Data;
using UnityEngine;
using Utils.Localization;

namespace UI.Rewards
{
    public class ShipModificationBonusPanel : ShipBonusPanel
    {
        [SerializeField]
        private GameObject _fullModificationImage;
        [SerializeField]
        private GameObject _topShipModificationImage;
        [SerializeField]
        private GameObject _shipRoot;
        
        public override void SetShip(string shipId)
        {
            if (shipId == "TopShip")
            {
                _shipRoot.SetActive(false);
                _fullModificationImage.SetActive(false);
                _topShipModificationImage.SetActive(true);
                Description.text = Localizer.Convert("%MODIFY_TOP_SHIP%");
                return;
            }
            
            _shipRoot.SetActive(true);
            _fullModificationImage.SetActive(true);
            _topShipModificationImage.SetActive(false);
            base.SetShip(shipId);
        }

        protected override void SetDescription(Blueprint blueprint)
        {
            // The text is the localized blueprint name plus the mod count; for example, a
            // blueprint with 3 mods gives "Name + 3".
            Description.text = string.Format("{0} + {1}", Localizer.Convert(blueprint.bpName), blueprint.mods.Count);
        }
    }
}
