/*
 * Schedules re-checks of chest availability for two chest services: the purchases service and the
 * free offers service. On Start it asks both services to check their chests. It then starts one
 * real-time coroutine for each chest not yet restored and each chest not yet expired. Each
 * coroutine waits the time that the service reports for that chest, then calls that service's
 * CheckAvailableChests. When either service opens a chest, or a bundle purchase event arrives, the
 * whole schedule is rebuilt. Handlers are attached in Awake and detached in OnDestroy.
 */
using System.Collections;
using Data;
using Purchases;
using FreeOffers;
using Services;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Monitors
{
    public class ChestsMonitor : MonoBehaviour
    {
        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        [Inject] private PurchasesService _purchasesService;
        [Inject] private FreeOffersService _freeOffersService;
        [Inject] private PopupManager _popupManager;

        private void Awake()
        {
            EventManager.Attach<BundlePurchaseEvent>(OnPurchase);
            _purchasesService.ChestOpened += OnChestStateChanged;
            _freeOffersService.ChestOpened += OnChestStateChanged;
        }

        private void Start()
        {
            CheckAvailableItems();
        }

        private void OnDestroy()
        {
            EventManager.Detach<BundlePurchaseEvent>(OnPurchase);
            _purchasesService.ChestOpened -= OnChestStateChanged;
            _freeOffersService.ChestOpened -= OnChestStateChanged;
        }

        private void OnChestStateChanged(string s)
        {
            RefreshChestsChecking();
        }

        private void OnPurchase(BundlePurchaseEvent bundlePurchaseEvent)
        {
            // On a purchase only the purchases service re-checks its chests before the timers for
            // both services are rebuilt.
            _purchasesService.CheckAvailableChests();
            RefreshChestsChecking();
        }

        private void CheckAvailableItems()
        {
            _purchasesService.CheckAvailableChests();
            _freeOffersService.CheckAvailableChests();
            RefreshChestsChecking();
        }

        private void RefreshChestsChecking()
        {
            // Stopping every coroutine on this component first keeps the rebuild from stacking
            // duplicate timers. A delayed check that fires does not reschedule anything;
            // rescheduling happens only through the handlers that call this method.
            StopAllCoroutines();
            RefreshChestsChecking(_purchasesService);
            RefreshChestsChecking(_freeOffersService);
        }

        private void RefreshChestsChecking(AbstractChestsService abstractChestsService)
        {
            foreach (var chestData in abstractChestsService.GetNotRestoredChests())
            {
                var timeLeft = abstractChestsService.TimeLeftForChestRestoration(chestData);
                var coroutine = DelayedCheckAvailableChests(timeLeft, abstractChestsService);
                StartCoroutine(coroutine);
            }
                
            foreach (var chestData in abstractChestsService.GetNotExpiredChests())
            {
                var timeLeft = abstractChestsService.TimeLeftForChestExpiration(chestData);
                var coroutine = DelayedCheckAvailableChests(timeLeft, abstractChestsService);
                StartCoroutine(coroutine);
            }
        }
        
        private IEnumerator DelayedCheckAvailableChests(long timeLeft, AbstractChestsService abstractChestsService)
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so these timers keep running while
            // the game is paused. The long value is used as seconds.
            yield return new WaitForSecondsRealtime(timeLeft);
            abstractChestsService.CheckAvailableChests();
        }
    }
}
