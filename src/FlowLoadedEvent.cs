/*
 * Immutable event carrying the FlowState it was created with.
 */
using FlowState = FirstTimeFlow.FlowState;

public class FlowLoadedEvent : EventManager.IEvent
{
	public FlowState State { get; }

	public FlowLoadedEvent(FlowState state)
	{
		State = state;
	}
}
