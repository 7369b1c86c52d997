/*
 * Shows one module, found by id in the module database. The panel displays its icon, its localized
 * name, a multi-line description built from its description entries, and its modification text.
 * Each text field is optional and is skipped when unassigned. The id is kept so that a click can
 * open the module info popup for the same module.
 */
using System;
using Data;
using ModestTree;
using UI.Popup;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Utils.Localization;

using Zenject;


namespace UI.Rewards
{
    public class ModuleBonusPanel : MonoBehaviour, IPointerClickHandler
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
        [Inject]
        private PopupManager _popupManager;

        private string _moduleId;

        public void SetModule(string moduleId)
        {
            _moduleId = moduleId;
            ShipBuilding.Modules.Module modulePrefab = Data.ModuleDatabase.Instance.GetModulePrefab(moduleId);
            // The icon image has no null check, unlike the text fields.
            _icon.sprite = modulePrefab.icon;
            if (_nameText != null)
            {
                _nameText.text = _localizer.Convert(modulePrefab.moduleName);
            }

            // Unity's bool conversion treats an unassigned or destroyed Text as false.
            if (_descriptionText)
            {
                _descriptionText.text = GetModuleDescription(modulePrefab);
            }

            if (_modificationText)
            {
                // The modification label is shown only for a non-null, non-empty value and is
                // hidden otherwise.
                if (modulePrefab.Modification != null && !modulePrefab.Modification.IsEmpty())
                {
                    _modificationText.text = modulePrefab.Modification;
                    _modificationText.gameObject.SetActive(true);
                }
                else
                {
                    _modificationText.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Each entry becomes "localized text, space, value", and entries are joined by newlines
        /// with none at the end. Two entries give two lines, and no entries give an empty string.
        /// </summary>
        private string GetModuleDescription(ShipBuilding.Modules.Module module)
        {
            string description = "";
            var moduleDescription = module.ModDescription;
            for (int i = 0; i < moduleDescription.Count; i++)
            {
                var addon = moduleDescription[i];
                description += $"{_localizer.Convert(addon.DescriptionId)} {addon.Value}";
                if (i < moduleDescription.Count - 1)
                {
                    description += Environment.NewLine;
                }
            }
            return description;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Looks the prefab up again from the stored id, so SetModule must have run before a
            // click.
            _popupManager.ShowModuleInfo(ModuleDatabase.Instance.GetModulePrefab(_moduleId));
        }
    }
}
