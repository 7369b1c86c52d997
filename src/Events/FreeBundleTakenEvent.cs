namespace Events
{
	/// <summary>
	/// Sent when the server has given the free bundle, after the player's time of the last free bundle is updated; the
	/// free bundle then locks for its cooldown.
	/// </summary>
	public class FreeBundleTakenEvent : EventManager.IEvent
	{
	}
}
