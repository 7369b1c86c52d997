namespace Events
{
	/// <summary>
	/// Sent when a ship's list of undo steps grows, shrinks or is cleared.
	/// </summary>
	public class UndoListForShipChangedEvent : EventManager.IEvent
	{
	}
}
