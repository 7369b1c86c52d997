/*
 * Offers to buy the ship behind a ship-trial id: SetTrialSettings fills in the localized ship
 * name, required level, price and sprite, and the buy button checks the current shipyard slot
 * before calling the trial service's BuyShip. When opened with buyOrCancelTrial set, closing the
 * popup through Close cancels the trial on the current slot, while the buy paths call base.Close
 * so that cancellation is skipped.
 */
using UI.Labels;
using UnityEngine;
using UnityEngine.UI;
using Data.ShipTrial;
using Services;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class BuyTrialShipPopup : UI.Popup.Popup
    {
        [SerializeField]
        private Image _shipImage;
        [SerializeField]
        private Text _shipName;
        [SerializeField]
        private Button _buyButton;
        [SerializeField]
        private Text _cost;

        private ShipTrialSettings _settings;
        [Inject]
        private Utils.Localization.Localizer _localizer;
        [Inject]
        private Data.BlueprintDatabase _blueprintDatabase;
        [Inject]
        private ShipService _shipService;
        [Inject]
        private ShipTrialService _shipTrialService;
        [Inject]
        private Biller _biller;

        private bool _buyOrCancelTrial;

        void Start()
        {
            _buyButton.onClick.AddListener(OnBuyConfirmation);
        }

        /// <summary>
        /// Must run before the buy button is used, since OnYes does nothing while _settings is
        /// null.
        /// </summary>
        public void SetTrialSettings(string trialId, bool buyOrCancelTrial)
        {
            _settings = _shipTrialService.GetSettings(trialId);

            var shipId = _settings.ShipId;
            var bp = _blueprintDatabase.GetBlueprint(shipId);
            string localizedName = _localizer.Convert(bp.bpName);
            _shipName.text = _localizer.Convert("%SP_SHIP_REWARD%", localizedName, bp.requiredLevel);

            _cost.text = _biller.GetLocalizedPriceFull(trialId);

            _shipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + shipId);

            _buyOrCancelTrial = buyOrCancelTrial;
        }

        /// <summary>
        /// A locked slot only shows the locked-slot popup, a replaceable slot defers the purchase
        /// to the replace confirmation, and any other result buys at once; in every case this popup
        /// closes via base.Close, skipping the trial cancellation in Close.
        /// </summary>
        private void OnBuyConfirmation()
        {
            var result = _shipService.CheckCurrentSlot();
            if (result == CheckSlotResult.Locked)
            {
                _shipService.ShowLockedSlotPopup();
            }
            else if (result == CheckSlotResult.Replaceable)
            {
                _shipService.ShowReplacePopup(OnYes);
            }
            else
            {
                OnYes();
            }

            base.Close();
        }

        private void OnYes()
        {
            if (_settings == null)
            {
                return;
            }

            _shipTrialService.BuyShip(_settings.Id);

            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this stops touching the button if the popup was destroyed by the time BuyShip
            // returned.
            if (this == null)
            {
                return;
            }

            _buyButton.interactable = false;
            base.Close();
        }

        public override void Close()
        {
            if (_buyOrCancelTrial)
            {
                _shipTrialService.CancelShipTrial(NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlot);
            }

            base.Close();
        }
    }
}
