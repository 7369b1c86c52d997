/*
 * Event carrying its own copy of a list of unlock names.
 */
using System.Collections.Generic;

public class TechsUnlocksChangedEvent : EventManager.IEvent
{
	public List<string> UnlockList { get; }

	public TechsUnlocksChangedEvent(ICollection<string> unlockList)
	{
		// A copy is taken, so later changes to the caller's collection do not reach the event.
		UnlockList = new List<string>(unlockList);
	}
}
