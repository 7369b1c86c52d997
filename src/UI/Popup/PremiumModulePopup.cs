/*
 * Shows a premium module's icon, localized name, modification text and a description built from
 * its modification entries, and can send the player to the black market scene.
 */
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class PremiumModulePopup : Popup
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _descriptionText;
        [SerializeField]
        private Text _modificationText;

        [Inject]
        private Localizer _localizer;

        public void SetModule(Module module)
        {
            _icon.sprite = module.icon;
            _nameText.text = _localizer.Convert(module.moduleName);
            _descriptionText.text = GetModuleDescription(module);
            _modificationText.text = module.Modification;
        }

        /// <summary>
        /// Each entry becomes its localized description id, a space and its value, and entries are
        /// joined by newlines with no trailing one; two entries give "A 5", a newline and "B 10",
        /// and an empty list gives "".
        /// </summary>
        private string GetModuleDescription(Module module)
        {
            var returnValue = "";

            var modifications = module.ModDescription;
            for (int i = 0; i < modifications.Count; i++)
            {
                var mod = modifications[i];
                returnValue += string.Format("{0} {1}", _localizer.Convert(mod.DescriptionId), mod.Value);
                if (i < modifications.Count - 1)
                {
                    returnValue += System.Environment.NewLine;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The door transition starts the scene change before the popup closes itself.
        /// </summary>
        public void GoToBlackMarket()
        {
            Doors.Instance.CloseAndChangeScene("BlackMarket");
            Close();
        }
    }
}
