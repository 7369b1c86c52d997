/*
 * Drives the special offer button. It subscribes in Awake to the service's update and obtained
 * events and unsubscribes in OnDestroy. Each update picks the first available offer, hides the
 * button when there is none, and opens the offer popup once until the service records it as shown.
 * A click opens the list popup when more than one offer exists, and the single-offer popup
 * otherwise. Update refreshes the countdown every frame.
 */
using SpecialOffers;

using UI.Popup;

using UnityEngine;
using UnityEngine.UI;

using Zenject;


namespace UI.SpecialOffers
{
    [RequireComponent(typeof(Button))]
    public class SpecialOfferButton : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private Text _timeLeft;

        [Inject]
        private Data.PlayerData _playerData;
        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private SpecialOfferService _specialOfferService;

        private Button _button;
        /// <summary>
        /// Update reads this every frame. That stays valid because the object is deactivated
        /// whenever this is null.
        /// </summary>
        private SpecialOffer _specialOffer;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // Subscribing in Awake rather than OnEnable keeps events arriving while the object is
            // inactive, so an update can reactivate the button.
            _specialOfferService.SpecialOffersUpdated += OnSpecialOfferUpdated;
            _specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;

            _button.onClick.AddListener(ShowSpecialOfferPopup);
        }

        private void Start()
        {
            // The shown flag is read before the update opens the new-offer popup and marks it shown.
            bool shownBefore = _specialOfferService.NewSpecialOfferShown;
            OnSpecialOfferUpdated();
            if (shownBefore)
            {
                return;
            }

            // One show event per available offer, sent only when this Start opened the new-offer
            // popup.
            foreach (SpecialOffer specialOffer in _specialOfferService.GetAvailableSpecialOffers())
            {
                TrackerManager trackerManager = TrackerManager.Instance;
                trackerManager.PrepareEvent(TrackEventName.TE_OfferShow);
                trackerManager.AddEventAttribute("Id", specialOffer.BundleId);
                trackerManager.AddEventAttribute("TrafficType", _playerData.ConversionData?.Status);
                trackerManager.FlushPreparedEvent();
            }
        }

        private void OnEnable()
        {
            // Plays each time the object becomes active, including when an update reactivates it.
            _animator.Play("SellButtonIn");
        }
        private void Update()
        {
            _timeLeft.text = _specialOffer.GetFormattedTimeLeft();
        }

        private void OnDestroy()
        {
            _specialOfferService.SpecialOffersUpdated -= OnSpecialOfferUpdated;
            _specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
        }

        /// <summary>
        /// The offer id is ignored, and any obtained offer triggers a full refresh.
        /// </summary>
        private void OnSpecialOfferObtained(string s)
        {
            OnSpecialOfferUpdated();
        }

        private void OnSpecialOfferUpdated()
        {
            _specialOffer = _specialOfferService.GetFirstAvailableSpecialOffer();
            gameObject.SetActive(_specialOffer != null);
            // The flag is set even when no offer exists. In that case ShowSpecialOfferPopup shows
            // nothing, and the automatic popup will not open later.
            if (!_specialOfferService.NewSpecialOfferShown)
            {
                ShowSpecialOfferPopup();
                _specialOfferService.SetNewSpecialOfferShown();
            }
        }

        private void ShowSpecialOfferPopup()
        {
            // The list popup takes priority over a single offer whenever more than one is
            // available.
            if (_specialOfferService.GetAvailableSpecialOffers().Count > 1)
            {
                _popupManager.ShowSpecialOfferListPopup();
                return;
            }

            if (_specialOffer != null)
            {
                _popupManager.ShowSpecialOfferPopup(_specialOffer);
            }
        }
    }
}
