/*
 * Fills two text fields for one module addon: the description id is passed through the injected
 * localizer, while the value string is shown unchanged.
 */
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.BlackMarket {
    public class AddonDescriptionPanel : MonoBehaviour {
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _value;

        [Inject] 
        private Localizer _localizer;

        public void SetAddonDescription(Module.ModuleAddonDescription addonDescription) {
            _description.text = _localizer.Convert(addonDescription.DescriptionId);
            _value.text = addonDescription.Value;
        }
    }
}
