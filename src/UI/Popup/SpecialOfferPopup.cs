/*
 * Popup for a purchasable special offer: SetSpecialOffer fills the description, prices, sale
 * badge, reward list and fake pack counter, and Update refreshes the countdown and that counter
 * each frame. It closes itself when the service reports the offer obtained or no longer available.
 * The yes button obtains the offer through the service or, for offers that include ships, first
 * goes through the ship slot popups. SetSpecialOffer must be called before the first Update.
 */
using System;
using System.Collections;
using Data;
using SpecialOffers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UI.Rewards;
using Utils;
using Zenject;
using Utils.Localization;

namespace UI.Popup
{
    public class SpecialOfferPopup : YesNoPopup
    {
        [SerializeField] private Text _description;
        [SerializeField] private Text _timeLeft;

        [SerializeField] private Text _packsRemaining;
        [SerializeField] private GameObject _packsRemainingRoot;

        [SerializeField] private RewardPanel _rewardPanel;

        [SerializeField] private string _salePrefix = "-";
        [SerializeField] private string _salePostfix = "%";

        [SerializeField] private GameObject _saleRoot;
        [SerializeField] private GameObject _oldPriceRoot;
        [SerializeField] private Text _oldPrice;
        [SerializeField] private Text _actualPrice;
        [SerializeField] private Text _saleValue;


        [Inject] private SpecialOfferService _specialOfferService;
        [Inject] private Localizer _localizer;
        [Inject] private Biller _biller;
        [Inject] private ShipService _shipService;

        private SpecialOffer _specialOffer;

        void Start()
        {
            // Subscriptions made in Start are removed in OnDestroy, so a destroyed popup no longer
            // reacts to service events.
            _specialOfferService.SpecialOffersUpdated += OnSpecialOffersUpdated;
            _specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;
        }

        void Update()
        {
            _timeLeft.text = _specialOffer.GetFormattedTimeLeft();

            if (_specialOffer.IsFake)
            {
                // Only fake offers refresh the counter; UpdateFakeAmount is called from the
                // FakePackSpending coroutine.
                _packsRemaining.text = _specialOffer.FakeAmount.ToString();
            }
        }

        void OnDestroy()
        {
            _specialOfferService.SpecialOffersUpdated -= OnSpecialOffersUpdated;
            _specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
        }

        void OnSpecialOfferObtained(string bundleId)
        {
            if (_specialOffer == null)
            {
                return;
            }

            if (_specialOffer.BundleId == bundleId)
            {
                Close();
            }
        }

        void OnSpecialOffersUpdated()
        {
            if (_specialOfferService.IsSpecialOfferAvailable(_specialOffer.BundleId))
            {
                return;
            }

            Close();
        }

        public void SetSpecialOffer(SpecialOffer specialOffer)
        {
            _specialOffer = specialOffer;
            var settings = specialOffer.Settings;

            _description.text = _specialOffer.GetLocalizedDescription();

            _actualPrice.text = _localizer.Convert("%PAY_FOR_STARTERPACK%", _biller.GetLocalizedPrice(settings.BundleId, 0), _biller.GetLocalizedCurrency(settings.BundleId));

            if (settings.SalePercents != 0)
            {
                _oldPrice.text = _localizer.Convert("%PAY_FOR_STARTERPACK%", _biller.GetLocalizedPrice(settings.BundleId, settings.SalePercents), _biller.GetLocalizedCurrency(settings.BundleId));
                // Example: with the default prefix and postfix, SalePercents 30 shows "-30%".
                _saleValue.text = $"{_salePrefix}{settings.SalePercents}{_salePostfix}";
            }

            // A zero sale hides the old price and the badge; their texts are not updated in that
            // case.
            _oldPriceRoot.SetActive(settings.SalePercents != 0);
            _saleRoot.SetActive(settings.SalePercents != 0);

            _packsRemainingRoot.SetActive(settings.FakePackExists);


            _rewardPanel.Clear();
            _rewardPanel.SetRewardSettings(settings.Reward);
            if (settings.ChestExists)
            {
                _rewardPanel.AddToBonuses(settings.Chest);
            }

            if (specialOffer.IsFake)
            {
                StartCoroutine(FakePackSpending());
            }
        }

        protected override void OnYesButtonClick()
        {
            // Offers granting ships check the current ship slot: only Replaceable leads to Obtain,
            // as the callback of the replace popup, while the other listed results show a popup
            // and return; a result not listed falls through to Obtain.
            if (_specialOffer.Settings.Reward.ShipIds.Count > 0)
            {
                switch (_shipService.CheckCurrentSlot())
                {
                    case CheckSlotResult.Replaceable:
                        _shipService.ShowReplacePopup(Obtain);
                        return;
                    case CheckSlotResult.NonReplaceable:
                    case CheckSlotResult.Obtainable:
                        _shipService.ShowNonReplaceablePopup();
                        return;
                    case CheckSlotResult.Locked:
                        _shipService.ShowLockedSlotPopup();
                        return;
                }
            }

            Obtain();
        }

        void Obtain()
        {
            _specialOfferService.ObtainSpecialOffer(_specialOffer.BundleId);
        }

        IEnumerator FakePackSpending()
        {
            // Loops while the offer has time left, then updates the amount once more after the
            // loop ends.
            while (_specialOffer.GetTimeLeft(raw: false) > 0)
            {
                _specialOffer.UpdateFakeAmount();
                // With int arguments Random.Range excludes the upper bound, so this is 4 and each
                // wait is four real seconds, unaffected by the time scale.
                int time = UnityEngine.Random.Range(4, 5);
                yield return new WaitForSecondsRealtime(time);
            }

            _specialOffer.UpdateFakeAmount();
        }
    }
}
