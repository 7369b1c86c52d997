/*
 * Displays a module's icon, localized name and modification text. An optional description is built
 * from the module's mod description entries, each a localized label plus a value.
 */
using ShipBuilding.Modules;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI
{
    public class ModulePanel : MonoBehaviour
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
            // Resizes the image to the new sprite's own pixel size.
            _icon.SetNativeSize();
            _nameText.text = _localizer.Convert(module.moduleName);
            // The description text is optional and left alone when unassigned.
            if (_descriptionText != null)
            {
                _descriptionText.text = GetModuleDescription(module);
            }
            _modificationText.text = module.Modification;
        }

        /// <summary>
        /// Each entry becomes its localized description, a space and its value, with newlines
        /// between entries and none after the last. Two entries give "A 5", a newline, then "B 10";
        /// an empty list gives an empty string.
        /// </summary>
        private string GetModuleDescription(Module module)
        {
            var description = "";

            var addonDescriptionList = module.ModDescription;
            for (int i = 0; i < addonDescriptionList.Count; i++)
            {
                var addon = addonDescriptionList[i];
                description += string.Format("{0} {1}", _localizer.Convert(addon.DescriptionId), addon.Value);

                if (i < addonDescriptionList.Count - 1)
                {
                    description += System.Environment.NewLine;
                }
            }

            return description;
        }
    }
}
