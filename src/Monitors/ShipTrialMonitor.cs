/*
 * Reacts to ship-trial situations in the shipyard. When a slot is activated and both its slot data
 * and its displayed ship are trials with durability at or below zero, it offers to buy the ship or
 * end the trial. A level change requests fresh trial data unless a login or logout is in progress.
 * A bundle purchase whose id matches a ship trial setting either obtains the trial ship or, on
 * failure, returns to PlayerMenu.
 */
using Data;
using Events;
using Services;
using UI;
using UI.Popup;
using Zenject;

namespace Monitors
{
    public class ShipTrialMonitor : UnityEngine.MonoBehaviour
    {
        [Inject] private ShipTrialService _shipTrialService;
        [Inject] private readonly Settings _settings;
        [Inject] private readonly Data.PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        
        private void Awake()
        {
            EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
        }

        private void Start()
        {
            // These handlers are attached in Start, after every Awake has run, while the slot
            // handler is attached in Awake.
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
            EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
        }

        private void OnDestroy()
        {
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
            EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);
            EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
        }

        private void OnPlayerLevelChanged()
        {
            if (_serverManager.LoginGoingOn || _serverManager.LogoutIsGoingOn)
                return;
            
            _shipTrialService.UpdateData();
        }
        
        private void OnSlotActivated(ShipyardSlotActivated e)
        {
            int slot = e.Slot;
            var slotData = BehaviourSingleton<Shipyard>.Instance.GetSlotData(slot);
            var ship = NonPersistentSingleton<ShipyardUI>.Instance.GetShip(slot);

            // The popup appears only for a trial whose durability is used up; a missing slot or
            // ship, or any remaining durability, ends the handler here.
            if (slotData == null || !slotData.IsTrial || ship == null || !ship.IsTrial ||
                BehaviourSingleton<Shipyard>.Instance.GetDurability(slot) > 0) return;
            
            // The trial id is read now and captured by the buy callback, so the callback uses this
            // id even if the data changes while the popup is open.
            var shipTrialId = _shipTrialService.GetSlotTrial(slot);
            BehaviourSingleton<PopupManager>.Instance.ShowYesNoPopup("%TRIAL_ENDED_POPUP_TITLE%",
                "%TRIAL_ENDED_POPUP_MESSAGE%",
                "%TRIAL_ENDED_POPUP_BUY%", "%TRIAL_ENDED_POPUP_CANCEL%", () => BuyCallback(shipTrialId, slot),
                () => RestoreCallback(slot), false, true, true);
        }
        
        private void RestoreCallback(int slot)
        {
            _shipTrialService.CancelShipTrial(slot);
        }

        /// <summary>
        /// With no trial id for the slot, choosing buy falls back to cancelling the trial.
        /// </summary>
        private void BuyCallback(string shipTrialId, int slot)
        {
            if(string.IsNullOrEmpty(shipTrialId))
                RestoreCallback(slot);
            else 
                BehaviourSingleton<PopupManager>.Instance.ShowBuyTrialShipPopup(shipTrialId, true);
        }

        private void OnBundlePurchased(BundlePurchaseEvent e)
        {
            // The bundle id is used as a ship trial settings id; bundles with no matching trial
            // setting are ignored here.
            var settings = _shipTrialService.GetSettings(e.Bundle);
            if (settings == null) return;
            
            // Closes the load popup that ShipTrialService.BuyShip shows before it calls the
            // biller.
            BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
            if (e.Success)
            {
                _shipTrialService.OnTrialShipPurchased(settings);
            }
            else
            {
                // A failed trial purchase closes the doors and changes to the PlayerMenu scene.
                BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("PlayerMenu", null);
            }
        }
    }
}
