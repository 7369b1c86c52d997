/*
 * Presents the contents of a purchase: SetPurchaseSettings stores the settings and then refreshes
 * the ship, soft currency, hard currency and module sections in turn. Each section turns its root
 * off and returns early when the purchase has nothing of that kind, so content left from an
 * earlier call stays hidden.
 */
using Data;
using Purchases;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class PurchasePopup : Popup
    {
        /// <summary>
        /// Serialized switch that lets a popup instance suppress the ship section even when the
        /// purchase includes a ship.
        /// </summary>
        [SerializeField]
        private bool _needToShowShip;

        [SerializeField]
        private GameObject _shipRoot;
        [SerializeField]
        private Image _shipImage;
        [SerializeField]
        private Text _shipReward;

        [SerializeField]
        private GameObject _softRoot;
        [SerializeField]
        private Text _softAmount;

        [SerializeField]
        private GameObject _hardRoot;
        [SerializeField]
        private Text _hardAmount;

        [SerializeField]
        private Transform _modulesRoot;
        [SerializeField]
        private ModuleIcon _modulePrefab;

        [Inject]
        private PurchasesService _purchasesService;
        [Inject]
        private Localizer _localizer;
        [Inject]
        private BlueprintDatabase _blueprintDatabase;
        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private IInstantiator _instantiator;

        private PurchaseSettings _purchaseSettings;

        public void SetPurchaseSettings(PurchaseSettings purchaseSettings)
        {
            _purchaseSettings = purchaseSettings;

            UpdateShip();
            UpdateSoft();
            UpdateHard();
            UpdateModules();
        }

        private void UpdateShip()
        {
            var enabled = !string.IsNullOrEmpty(_purchaseSettings.ShipId) && _needToShowShip;
            _shipRoot.SetActive(enabled);
            if (!enabled)
            {
                return;
            }

            var shipBlueprint = _blueprintDatabase.GetBlueprint(_purchaseSettings.ShipId);

            _shipReward.text = _localizer.Convert("%SP_SHIP_REWARD%", _purchaseSettings.ShipId, shipBlueprint.requiredLevel);

            _shipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + _purchaseSettings.ShipId);
        }

        private void UpdateSoft()
        {
            // Only zero hides the section; any other amount, positive or negative, is shown as its
            // plain number.
            var enabled = _purchaseSettings.Soft != 0;
            _softRoot.SetActive(enabled);
            if (!enabled)
            {
                return;
            }

            _softAmount.text = _purchaseSettings.Soft.ToString();
        }

        private void UpdateHard()
        {
            var enabled = _purchaseSettings.Hard != 0;
            _hardRoot.SetActive(enabled);
            if (!enabled)
            {
                return;
            }

            _hardAmount.text = _purchaseSettings.Hard.ToString();
        }

        private void UpdateModules()
        {
            var enabled = _purchaseSettings.Modules.Count != 0;
            _modulesRoot.gameObject.SetActive(enabled);
            if (!enabled)
            {
                return;
            }

            // Old icons are destroyed before new ones are added; Unity's Destroy takes effect at
            // the end of the frame, so the old children briefly remain under the root.
            foreach (Transform child in _modulesRoot)
            {
                Destroy(child.gameObject);
            }

            foreach (var module in _purchaseSettings.Modules)
            {
                // Instantiated through Zenject so each ModuleIcon gets its popup manager injected,
                // then reparented with worldPositionStays false so the icon keeps its prefab-local
                // layout under the root.
                var moduleIcon = _instantiator.InstantiatePrefabForComponent<ModuleIcon>(_modulePrefab);
                var modulePrefab = CustomScriptableObject<ModuleDatabase>.Instance.GetModulePrefab(module);
                moduleIcon.SetModule(modulePrefab);
                moduleIcon.transform.SetParent(_modulesRoot, false);
            }
        }
    }
}
