namespace Events
{
	/// <summary>
	/// Sent by FriendsClaimMonitor when the friends' reward locks (false) or its interval ends at a
	/// level that allows the claim (true).
	/// </summary>
	public class FriendsClaimAvailableEvent : EventManager.IEvent
	{
		public bool Available { get; }

		public FriendsClaimAvailableEvent(bool available)
		{
			Available = available;
		}
	}
}
