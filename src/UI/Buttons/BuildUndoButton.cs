/*
 * Enables the undo button in the build view only when the first-time flow has reached Reforge, the
 * Build tab is open and the edited ship has undos. The same check runs from three triggers: a flow
 * state change, a change to the ship's undo list and the object being enabled. The last two read
 * the current state from FirstTimeFlow.
 */
using Events;
using FlowState = FirstTimeFlow.FlowState;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class BuildUndoButton : MonoBehaviour
    {
        [Inject]
        private ShipyardUI _shipyardUi;

        private Button _button;

        [Inject]
        private void Initialize()
        {
            _button = GetComponent<Button>();
            EventManager.Attach<FlowStateChangedEvent>(OnFlowStateChanged);
            EventManager.Attach<UndoListForShipChangedEvent>(OnUndoListForShipChanged);
        }

        private void OnUndoListForShipChanged(UndoListForShipChangedEvent e)
        {
            // The undo-list event carries nothing the check uses, so the flow state is fetched
            // again.
            OnFlowStateChanged(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState());
        }

        private void OnEnable()
        {
            OnFlowStateChanged(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState());
        }

        private void OnDestroy()
        {
            EventManager.Detach<FlowStateChangedEvent>(OnFlowStateChanged);
            EventManager.Detach<UndoListForShipChangedEvent>(OnUndoListForShipChanged);
        }

        private void OnFlowStateChanged(FlowStateChangedEvent e)
        {
            OnFlowStateChanged(e.State);
        }

        private void OnFlowStateChanged(FlowState state)
        {
            // The comparison follows enum order, so any state declared after Reforge also passes.
            if (state >= FirstTimeState.Reforge && _shipyardUi.CurrentTab == ShipyardTabType.Build)
            {
                var ship = NonPersistentSingleton<ModuleUIHandler>.Instance.Ship;

                _button.interactable = ship.HasUndos();
            }
            else
            {
                _button.interactable = false;
            }
        }
    }
}
