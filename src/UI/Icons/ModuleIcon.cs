/*
 * Displays a module's icon sprite and modification label, and on a click opens the module info
 * popup for the module last set through SetModule, unless InfoByClickEnabled is false.
 */
using ShipBuilding.Modules;
using UI.Labels;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace UI.Icons
{
    public class ModuleIcon : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Image _iconImage;
        [SerializeField]
        private ModuleModificationLabel _modificationName;

        public Module Module { get; private set; }
        public bool InfoByClickEnabled { get; set; } = true;

        [Inject]
        private PopupManager _popupManager;

        /// <summary>
        /// Virtual so subclasses can override the click behaviour; with InfoByClickEnabled off the
        /// click is ignored.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!InfoByClickEnabled)
            {
                return;
            }

            _popupManager.ShowModuleInfo(Module);
        }

        public void SetModule(Module module)
        {
            Module = module;

            _iconImage.sprite = module.icon;
            _modificationName.SetModule(module);
        }
    }
}
