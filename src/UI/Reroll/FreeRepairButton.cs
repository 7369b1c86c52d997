/*
 * Shows how many free repairs the player has left across all unexpired purchased and free-offer
 * chests, hides itself when none remain, and on click repairs the current shipyard ship without a
 * price.
 */
using System.Linq;
using Data;
using FreeOffers;
using Purchases;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Reroll
{
    [RequireComponent(typeof(Button))]
    public class FreeRepairButton : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        [Inject]
        private Settings _settings;
        [Inject]
        private Localizer _localizer;
        [Inject]
        private PurchasesService _purchasesService;
        [Inject]
        private FreeOffersService _freeOffersService;

        private Button _button;

        /// <summary>
        /// Refresh runs here and again whenever either service reports chests available; the
        /// subscriptions last until OnDestroy so the button can reappear after hiding itself.
        /// </summary>
        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Repair);
            _purchasesService.ChestsAvailable += OnChestsAvailable;
            _freeOffersService.ChestsAvailable += OnChestsAvailable;

            Refresh();
        }

        private void OnDestroy()
        {
            _purchasesService.ChestsAvailable -= OnChestsAvailable;
            _freeOffersService.ChestsAvailable -= OnChestsAvailable;
        }

        private void OnChestsAvailable(System.Collections.Generic.List<string> list)
        {
            Refresh();
        }

        private void Refresh()
        {
            var allChests = _purchasesService.GetNotExpiredChests();
            allChests.AddRange(_freeOffersService.GetNotExpiredChests());

            // Remaining counts come from the chests and totals from their settings, with a chest
            // that has no settings counting 0; chests with 2 of 3 and 1 of 3 left show the label
            // followed by "3/6".
            var allCount = allChests.Sum(x => x.FreeRepairsCountLeft);
            var allTotalCount = allChests.Sum(x => AbstractChestsService.FindChestSettings(x)?.FreeRepairsCount ?? 0);

            gameObject.SetActive(allCount > 0);
            _button.interactable = allCount > 0;
            _text.text = string.Format("{0} {1}/{2}", _localizer.Convert("%SHOP_BUNDLE_BONUS%"), allCount, allTotalCount);
        }

        private void Repair()
        {
            // Disabled at once so a second click cannot start another repair; only a later Refresh
            // re-enables it.
            _button.interactable = false;
            NonPersistentSingleton<ShipyardUI>.Instance.RepairShipWithoutPrice(true);
        }
    }
}
