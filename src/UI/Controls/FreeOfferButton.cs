/*
 * Shows a button only while the free offers service reports an offer that needs showing, and opens
 * that offer's popup on click. It subscribes to three service events in Awake and keeps them until
 * OnDestroy, so notifications still arrive while the object is inactive. Every event and each
 * OnEnable call Refresh, which asks the service for the first offer to show and hides the whole
 * object when there is none.
 */
using Data.FreeOffers;
using FreeOffers;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class FreeOfferButton : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [Inject]
        private FreeOffersService _freeOffersService;
        [Inject]
        private PopupManager _popupManager;

        private void Awake()
        {
            var button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);

            _freeOffersService.FreeOfferAvailable += OnFreeOfferAvailable;
            _freeOffersService.FreeOfferUnavailable += OnFreeOfferUnavailable;
            _freeOffersService.FreeOfferNeedToShow += OnFreeOfferNeedToShow;
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            _freeOffersService.FreeOfferAvailable -= OnFreeOfferAvailable;
            _freeOffersService.FreeOfferUnavailable -= OnFreeOfferUnavailable;
            _freeOffersService.FreeOfferNeedToShow -= OnFreeOfferNeedToShow;
        }

        private void OnFreeOfferNeedToShow(FreeOfferSettings freeOfferSettings)
        {
            Refresh();
        }

        private void OnFreeOfferUnavailable()
        {
            Refresh();
        }

        private void OnFreeOfferAvailable(FreeOfferSettings freeOfferSettings)
        {
            Refresh();
        }

        private void OnClick()
        {
            var button = GetComponent<Button>();

            // Interactivity is switched off around the popup call and restored right after it
            // returns.
            button.interactable = false;

            // Fetched again at click time rather than cached, so it reflects the latest service
            // state.
            var freeOfferSettings = _freeOffersService.GetFirstNeedToShowFreeOffer();

            _popupManager.ShowFreeOfferPopup(freeOfferSettings);

            button.interactable = true;
        }

        private void Refresh()
        {
            var freeOfferSettings = _freeOffersService.GetFirstNeedToShowFreeOffer();
            var buttonIsActive = freeOfferSettings != null;
            // Reactivating the object runs OnEnable, which calls Refresh again.
            gameObject.SetActive(buttonIsActive);

            var button = GetComponent<Button>();
            button.interactable = buttonIsActive;

            if(buttonIsActive)
            {
                // The flag is only ever set to true here, never reset to false.
                _animator.SetBool("IdleAnimationEnabled", true);
            }
        }
    }
}
