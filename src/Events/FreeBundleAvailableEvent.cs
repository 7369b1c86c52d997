namespace Events
{
	/// <summary>
	/// Sent by FreeBundleMonitor when the free bundle locks (false) or its cooldown ends (true).
	/// </summary>
	public class FreeBundleAvailableEvent : EventManager.IEvent
	{
		public bool Available { get; }

		public FreeBundleAvailableEvent(bool available)
		{
			Available = available;
		}
	}
}
