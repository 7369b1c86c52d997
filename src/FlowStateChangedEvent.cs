/*
 * Immutable event that hands one FlowState value to EventManager listeners.
 */
using FlowState = FirstTimeFlow.FlowState;

public class FlowStateChangedEvent : EventManager.IEvent
{
    public FlowStateChangedEvent(FlowState state)
    {
        State = state;
    }

    public FlowState State { get; }
}
