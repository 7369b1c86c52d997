/*
 * A list entry for one special offer. It sets the description once in Start, refreshes the timer
 * every frame, and on click opens the offer popup and then invokes the optional OnClick.
 * SpecialOffer must be assigned before Start runs.
 */
using System;
using SpecialOffers;

using UI.Popup;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Zenject;


namespace UI.SpecialOffers
{
    public class SpecialOfferPanel : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _timer;

        [Inject]
        private PopupManager _popupManager;

        public SpecialOffer SpecialOffer { private get; set; }
        public Action OnClick { private get; set; }

        private void Start()
        {
            _description.text = SpecialOffer.GetLocalizedDescription();
        }

        private void Update()
        {
            _timer.text = SpecialOffer.GetFormattedTimeLeft();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _popupManager.ShowSpecialOfferPopup(SpecialOffer);
            // The null-conditional call makes OnClick optional.
            OnClick?.Invoke();
        }
    }
}
