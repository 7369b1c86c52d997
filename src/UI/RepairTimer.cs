/*
 * Shows the remaining repair time and instant repair cost for the ship selected in the shipyard.
 * While enabled it listens for loaded timers and slot activation, and a positive time starts a
 * per-tick subscription on TimerUpdater. Each tick re-reads the current ship's repair time,
 * refreshing the texts or stopping once the time reaches zero or no ship is selected. Disabling
 * drops the tick and event subscriptions and hides the container.
 */
using Events;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI {
    public class RepairTimer : MonoBehaviour {
        [SerializeField]
        private Text _timeText;
        [SerializeField]
        private Text _costText;
        [SerializeField]
        private GameObject _container;
        [SerializeField]
        private Button _instantRepairButton;
        
        [Inject]
        private TimerUpdater _timerUpdater;
        [Inject]
        private ShipyardUI _shipyardUi;
        [Inject]
        private Shipyard _shipyard;
        
        private void Awake() {
            _instantRepairButton.onClick.AddListener(OnRepairClick);
        }

        private void OnEnable() {
            EventManager.Attach<TimersLoadedEvent>(OnTimersLoaded);
            EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
        }

        private void OnDisable() {
            Unsubscribe();
            EventManager.Detach<TimersLoadedEvent>(OnTimersLoaded);
            EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
            _container.SetActive(false);
        }

        private void OnSlotActivated(ShipyardSlotActivated e) {
            // Slot activation starts a timer only on the yard tab; on other tabs any running timer
            // is left as it is.
            if (_shipyardUi.CurrentTab == ShipyardTabType.Yard) {
                SetTimer(_shipyard.GetTimeToRepair(e.Slot));
            }
        }

        private void OnTimersLoaded(TimersLoadedEvent e) {
            var index = _shipyardUi.CurrentSlot;
            if (_shipyardUi.GetCurrentShip() != null) {
                // Indexes the loaded timers by the current slot, which must lie within e.Timers.
                SetTimer(e.Timers[index]);
            }
        }

        private void OnTick() {
            var time = _shipyard.GetTimeToRepairCurrent();
            var ship = _shipyardUi.GetCurrentShip();
            if (time > 0 && ship != null) {
                _timeText.text = StringUtil.TimeToString(time);
                var blueprint = ship.Blueprint;
                // Cost scales with the remaining share of repair time, in minutes: 300 s left of a
                // 10-minute repair costing 100 gives a ratio of 0.5 and cost 50, rounded up.
                var repairRatio = time / (blueprint.repairTime * 60f);
                _costText.text = StringUtil.DotFormat(Mathf.CeilToInt(blueprint.repairCost * repairRatio));
            } else {
                StopTimer();
            }
        }

        private void SetTimer(float timeLeft) {
            if (timeLeft <= 0) {
                StopTimer();
            } else {
                _container.SetActive(true);
                // OnTick runs at once so the texts fill before the first tick.
                _timerUpdater.Subscribe(OnTick, true);
                OnTick();
            }
        }

        private void StopTimer() {
            _container.SetActive(false);
            // Hiding resets the cost text to 0 and ends ticking; OnDisable also ends ticking, so
            // either path leaves no tick subscription.
            _costText.text = "0";
            Unsubscribe();
        }

        private void Unsubscribe() {
            _timerUpdater.Unsubscribe(OnTick);
        }

        private void OnRepairClick() {
            _shipyard.RepairCurrentShip();
        }
    }
}
