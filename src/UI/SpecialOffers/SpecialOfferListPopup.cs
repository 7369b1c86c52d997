/*
 * Shows a list of the currently available special offers, one panel per offer, parented under the
 * content transform. Start subscribes to the service's update and obtained events and builds the
 * list once; OnDestroy removes both handlers. Either event rebuilds the whole list from scratch,
 * and clicking any panel closes the popup.
 */
using UI.Popup;
using UnityEngine;
using SpecialOffers;
using Zenject;

namespace UI.SpecialOffers {
    public class SpecialOfferListPopup : Popup.Popup {
        [SerializeField]
        private Transform _content;
        [SerializeField]
        private SpecialOfferPanel _panelPrefab;

        [Inject]
        private SpecialOfferService _specialOfferService;
        [Inject]
        private IInstantiator _instantiator;

        private void Start() {
            _specialOfferService.SpecialOffersUpdated += OnSpecialOffersUpdated;
            _specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;

            UpdatePanels();
        }

        private void OnDestroy() {
            _specialOfferService.SpecialOffersUpdated -= OnSpecialOffersUpdated;
            _specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
        }

        private void UpdatePanels() {
            // Unity's Destroy is deferred to the end of the frame, so old children are still under
            // the content while the new panels are being added.
            foreach (Transform child in _content) {
                Destroy(child.gameObject);
            }

            foreach (var specialOffer in _specialOfferService.GetAvailableSpecialOffers()) {
                var panel = _instantiator.InstantiatePrefabForComponent<SpecialOfferPanel>(_panelPrefab);

                // Passing false keeps the panel's local layout values instead of preserving its
                // world position.
                panel.transform.SetParent(_content, false);
                panel.SpecialOffer = specialOffer;
                panel.OnClick = Close;
            }
        }

        /// <summary>
        /// The obtained offer's string is ignored; the full list is rebuilt so obtained offers drop
        /// out if the service no longer returns them.
        /// </summary>
        private void OnSpecialOfferObtained(string obj) {
            UpdatePanels();
        }

        private void OnSpecialOffersUpdated() {
            UpdatePanels();
        }
    }
}
