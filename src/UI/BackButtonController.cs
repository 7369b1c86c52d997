using UI.Popup;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Intercepts and handles all escape pressed events and manages state managers behaviour in these events.
    /// </summary>
    public class BackButtonController : MonoBehaviour
    {
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnEscapeButton();
            }
        }

        private void OnEscapeButton()
        {
            // Handlers are tried in priority order, topmost screen first; the first one that
            // reports handling the key stops the chain, so reordering changes which screen closes.
            if (BehaviourSingleton<PopupManager>.Instance != null && BehaviourSingleton<PopupManager>.Instance.OnEscapeButton())
            {
                // all good, popup manager disabled active popup
            }
            else if (NonPersistentSingleton<ShipPurchaseCategorySelector>.Instance != null && NonPersistentSingleton<ShipPurchaseCategorySelector>.Instance.OnEscapeButton())
            {
                // all good, ship purchase category selector returned us to the end of selectors
            }
            else if (NonPersistentSingleton<ShipInfoPanel>.Instance != null && NonPersistentSingleton<ShipInfoPanel>.Instance.OnEscapeButton())
            {
                // all good, ship info returned us to the ship purchase category selector
            }
            else if (NonPersistentSingleton<FFABattle>.Instance != null && NonPersistentSingleton<FFABattle>.Instance.isActiveAndEnabled)
            {
                // all good, mod battle handle by its own
            }
            else if (BehaviourSingleton<BattleManager>.Instance != null && BehaviourSingleton<BattleManager>.Instance.isActiveAndEnabled && BehaviourSingleton<BattleManager>.Instance.OnEscapeButton())
            {
                // all good, battle manager disabled active battle
            }
            else if (NonPersistentSingleton<ShipyardUI>.Instance != null && NonPersistentSingleton<ShipyardUI>.Instance.isActiveAndEnabled && NonPersistentSingleton<ShipyardUI>.Instance.OnEscapePressed())
            {
                // all good, shipyard ui disabled active shipyard panel (shop, fleet, mods)
            }
            else if (NonPersistentSingleton<PlayerMenu>.Instance != null && NonPersistentSingleton<PlayerMenu>.Instance.isActiveAndEnabled && NonPersistentSingleton<PlayerMenu>.Instance.OnEscapeButton())
            {
                // all good, player menu returned us to the default state
            }
        }
    }
}
