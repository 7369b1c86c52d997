/*
 * Holds the client's list of ship trials and forwards trial actions to the server or the biller.
 * Trial data arrives through ShipTrialDataEvent. It replaces PlayerData.ShipTrials, updates each
 * entry's local time through the time service and raises ShipTrialsUpdated. Actions sent to the
 * server (try, cancel, obtain) or to the biller (buy) first show the load popup. UpdateData only
 * sends a request; the new data comes back through the event.
 */
using System;
using System.Linq;
using Data;
using Data.ShipTrial;
using UI;
using UI.Popup;

namespace Services
{
    public class ShipTrialService
    {
        private readonly ServerManager _serverManager;
        private readonly Settings _settings;
        private readonly Data.PlayerData _playerData;
        private readonly IBiller _biller;
        private readonly ITimeService _timeService;
        
        public event Action ShipTrialsUpdated = () => { };
        
        public ShipTrialService(
            ServerManager serverManager, 
            Settings settings, 
            ITimeService timeService,
            Data.PlayerData playerData,
            IBiller biller)
        {
            _serverManager = serverManager;
            _settings = settings;
            _timeService = timeService;
            _playerData = playerData;
            _biller = biller;

            // The subscription lasts for the service's lifetime; nothing here detaches it.
            EventManager.Attach<ShipTrialDataEvent>(OnShipTrialDataUpdated);
        }
        
        private void OnShipTrialDataUpdated(ShipTrialDataEvent e)
        {
            // ToList stores a new list built from the event data.
            _playerData.ShipTrials = e.Data.ToList();
            // Local end times are set before ShipTrialsUpdated is raised, so listeners read
            // converted times.
            SetLocalEndTime();
            ShipTrialsUpdated();
        }

        private void SetLocalEndTime()
        {
            foreach (var shipTrialData in _playerData.ShipTrials)
            {
                shipTrialData.UpdateLocalTime(_timeService);
            }
        }

        public string GetSlotTrial(int slot)
        {
            var shipTrial = _playerData.ShipTrials.FirstOrDefault(x => x.ShipSlot == slot);
            return shipTrial?.Id;
        }

        public ShipTrialData GetAvailableToTry()
        {
            var shipTrials = _playerData.ShipTrials;
            // Any trial that can be bought blocks offering a trial to try. Example: [A buyable, B
            // tryable] gives null; [B tryable] gives B.
            return shipTrials.Any(x => x.IsAvailableToBuy(_timeService)) 
                ? null 
                : shipTrials.FirstOrDefault(x => x.IsAvailableToTry(_timeService));
        }

        public ShipTrialData GetAvailableToBuy()
        {
            var shipTrials = _playerData.ShipTrials;
            return shipTrials.FirstOrDefault(x => x.IsAvailableToBuy(_timeService));
        }

        public void TryShip(string trialId)
        {
            BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
            // The trial goes to the slot currently selected in ShipyardUI.
            _serverManager.TryShip(trialId, NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlot);
        }
        
        public void BuyShip(string trialId)
        {
            BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
            _biller.BuyItem(trialId);
        }
        
        public void CancelShipTrial(int slot)
        {    
            var shipTrial = _playerData.ShipTrials.FirstOrDefault(x => x.ShipSlot == slot);
            
            BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
            // With no trial in the slot, a null id is sent along with the slot.
            _serverManager.CancelShipTrial(shipTrial?.Id, slot);
        }

        public void UpdateData()
        {
            _serverManager.RequestShipTrialsData();
        } 
        
        public int GetTotalDurability(string shipTrial)
        {
            var settings = _settings.ShipTrials.FirstOrDefault(x => x.Id == shipTrial);
            // Returns 0 for an unknown trial id.
            return settings != null ? settings.Durability : 0;
        }

        public void ShowCancelTrialPopup(int currentSlot)
        {
            // The cancel label is used as the title. Yes cancels the trial in the given slot; no
            // passes a null action.
            BehaviourSingleton<PopupManager>.Instance.ShowYesNoPopup("%TRIAL_ENDED_POPUP_CANCEL%", string.Empty, "%YES%", "%NO%",
                () => CancelShipTrial(currentSlot), null, false, true, true);
        }

        public ShipTrialSettings GetSettings(string id)
        {
            return _settings.ShipTrials.FirstOrDefault(x => x.Id == id);
        }

        public void OnTrialShipPurchased(ShipTrialSettings settings)
        {   
            BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
            // Like TryShip, the obtained ship is placed in the slot currently selected in
            // ShipyardUI.
            _serverManager.ObtainTrialShip(settings.Id, NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlot);
        }
    }
}
