/*
 * Holds chest settings and, when clicked, asks the popup manager to show the chest info popup for
 * them. A click before SetChestSettings passes null.
 */
using Data.SpecialOffer;
using UI.Popup;

using UnityEngine;
using UnityEngine.EventSystems;

using Zenject;

namespace UI.Rewards
{
    public class ChestBonusPanel : MonoBehaviour, IPointerClickHandler
    {
        [Inject]
        private PopupManager _popupManager;

        private ChestSettings _chestSettings;

        public void SetChestSettings(ChestSettings chestSettings)
        {
            _chestSettings = chestSettings;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _popupManager.ShowChestInfoPopup(_chestSettings);
        }
    }
}
