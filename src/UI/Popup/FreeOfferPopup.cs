/*
 * Shows a free offer and lets the player take it. SetFreeOfferSettings checks availability, fills
 * the level texts and switches on the ship, module and chest sections the offer contains. For
 * offers with a ship, the yes button runs a shipyard slot check before asking the free-offers
 * service to take the offer. The take button starts non-interactable in Awake, reflects
 * availability after SetFreeOfferSettings, is disabled on click and is turned back on only by the
 * service's success callback.
 */
using Data;
using Data.FreeOffers;
using FreeOffers;
using UI.Icons;
using UI.Labels;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class FreeOfferPopup : YesNoPopup
    {
        [SerializeField]
        private Button _takeButton;
        [SerializeField]
        private Text _maxLevelRequirement;

        [Header("Ship Elements")]
        [SerializeField]
        private Image _shipImage;
        [SerializeField]
        private Text _shipReward;

        [Header("Chest Elements")]
        [SerializeField]
        private ChestPanel _chestPanel;

        [Header("Module Elements")]


        [SerializeField]
        private ModulePanel _modulePanelPrefab;
        [SerializeField]
        private Transform _modulesRoot;

        [SerializeField]
        private Text _levelRequirement;

        [SerializeField]
        private GameObject _lockedGraphic;
        [SerializeField]
        private GameObject _unlokcedGraphic;

        [SerializeField]
        private GameObject _shipGraphicRoot;
        [SerializeField]
        private GameObject _chestGraphicRoot;
        [SerializeField]
        private GameObject _moduleGraphicRoot;

        [Inject]
        private FreeOffersService _freeOfferService;
        [Inject]
        private Localizer _localizer;
        [Inject]
        private Biller _biller;
        [Inject]
        private BlueprintDatabase _blueprintDatabase;
        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private IInstantiator _instantiator;
        [Inject]
        private ShipService _shipService;



        /// <summary>
        /// Set by SetFreeOfferSettings and read by OnYesButtonClick and TakeOffer, so the settings
        /// must be assigned before the yes button is pressed.
        /// </summary>
        private FreeOfferSettings _freeOfferSettings;

        public void SetFreeOfferSettings(FreeOfferSettings freeOfferSettings)
        {
            _freeOfferSettings = freeOfferSettings;


            var isAvailable = _freeOfferService.IsFreeOfferAvailable(freeOfferSettings);

            // The minimum level is written with a leading space, so level 7 becomes " 7", while
            // the maximum level goes through a localized template.
            _levelRequirement.text = string.Format(" {0}", _freeOfferSettings.PlayerMinLevel);
            _maxLevelRequirement.text = _localizer.Convert("%AVAILABLE_TILL_LEVEL%", _freeOfferSettings.PlayerMaxLevel);

            _takeButton.interactable = isAvailable;
            _lockedGraphic.SetActive(!isAvailable);
            _unlokcedGraphic.SetActive(isAvailable);
            

            _shipGraphicRoot.SetActive(_freeOfferSettings.ShipExists);
            if (_freeOfferSettings.ShipExists)
            {
                var shipBlueprint = _blueprintDatabase.GetBlueprint(_freeOfferSettings.ShipId);
                _shipReward.text = _localizer.Convert("%SP_SHIP_REWARD%", _localizer.Convert(shipBlueprint.bpName),shipBlueprint.requiredLevel);
                _shipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + freeOfferSettings.ShipId);
            }
            
            _moduleGraphicRoot.SetActive(_freeOfferSettings.ModulesExists);
            if (_freeOfferSettings.ModulesExists)
            {
                // Each module id resolves to a prefab in the module database and gets its own
                // panel instantiated through Zenject, so the panel receives injections; panels are
                // appended under _modulesRoot.
                foreach (var moduleId in _freeOfferSettings.ModuleIds)
                {
                   var module = CustomScriptableObject<ModuleDatabase>.Instance.GetModulePrefab(moduleId);

                   var modulePanel = _instantiator.InstantiatePrefabForComponent<ModulePanel>(_modulePanelPrefab);
                   modulePanel.SetModule(module);
                   modulePanel.transform.SetParent(_modulesRoot);
                }
            }
            _chestGraphicRoot.SetActive(_freeOfferSettings.ChestExists);
            if (_freeOfferSettings.ChestExists)
            {
                _chestPanel.SetChest(_freeOfferSettings.Chest);
            }

        }

        protected override void OnYesButtonClick()
        {
            // Disabled first so further clicks are ignored while a slot popup or the service call
            // is pending.
            _takeButton.interactable = false;
            if (_freeOfferSettings.ShipExists)
            {
                // Only a replaceable slot (after confirmation) or a result not listed here
                // proceeds to TakeOffer; non-replaceable and locked slots just show their popups
                // and leave the button disabled.
                switch (_shipService.CheckCurrentSlot())
                {
                    case CheckSlotResult.Replaceable:
                        _shipService.ShowReplacePopup(TakeOffer);
                        break;
                    case CheckSlotResult.NonReplaceable:
                        _shipService.ShowNonReplaceablePopup();
                        break;
                    case CheckSlotResult.Locked:
                        _shipService.ShowLockedSlotPopup();
                        break;
                    default:
                        TakeOffer();
                        break;
                }
            }
            else
            {
                TakeOffer();
            }
            
        }
        private void TakeOffer()
        {
            _freeOfferService.TakeAvailableFreeOffer(_freeOfferSettings.Id, OnSuccess);
        }

        private void OnSuccess()
        {
            // Unity's null check is true for a destroyed button, so the callback does nothing if
            // the popup was destroyed before the take completed.
            if (_takeButton != null)
            {
                _takeButton.interactable = true;
            }
        }

        private void Awake()
        {
            _takeButton.interactable = false;
        }
    }
}
