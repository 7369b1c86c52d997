/*
 * Offers a ship from a referral bundle: SetPurchaseSettings fills the reward text and ship sprite
 * from the purchase's ship id, and the yes button checks the current shipyard slot before taking
 * the ship from the bundle.
 */
using Data;
using ShipBuilding;
using Purchases;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class ReferredShipPopup : YesNoPopup
    {
        [SerializeField]
        private Image _shipImage;
        [SerializeField]
        private Text _shipReward;

        [Inject]
        private PurchasesService _purchasesService;
        [Inject]
        private Localizer _localizer;
        [Inject]
        private BlueprintDatabase _blueprintDatabase;
        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private ShipService _shipService;

        private PurchaseSettings _purchaseSettings;

        public void SetPurchaseSettings(PurchaseSettings purchaseSettings)
        {
            _purchaseSettings = purchaseSettings;

            var shipBlueprint = _blueprintDatabase.GetBlueprint(purchaseSettings.ShipId);

            _shipReward.text = _localizer.Convert("%SP_SHIP_REWARD%", purchaseSettings.ShipId, shipBlueprint.requiredLevel);
            _shipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + _purchaseSettings.ShipId);
        }

        /// <summary>
        /// A replaceable slot takes the ship only after the replace confirmation, a non-replaceable
        /// or locked slot only shows the matching popup, and any other result takes the ship at
        /// once.
        /// </summary>
        protected override void OnYesButtonClick()
        {
            switch (_shipService.CheckCurrentSlot())
            {
                case CheckSlotResult.Replaceable:
                    _shipService.ShowReplacePopup(TakeShip);
                    break;
                case CheckSlotResult.NonReplaceable:
                    _shipService.ShowNonReplaceablePopup();
                    break;
                case CheckSlotResult.Locked:
                    _shipService.ShowLockedSlotPopup();
                    break;
                default:
                    TakeShip();
                    break;
            }
        }

        /// <summary>
        /// Uses the bundle id, so SetPurchaseSettings must have been called before yes is pressed.
        /// </summary>
        private void TakeShip()
        {
            _purchasesService.TakeReferredShipFromBundle(_purchaseSettings.BundleId);
        }
    }
}
