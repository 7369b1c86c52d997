namespace Events
{
	/// <summary>
	/// Sent by the shipyard screen whenever it shows a slot, also when it shows the same slot again after a change.
	/// </summary>
	public class ShipyardSlotActivated : EventManager.IEvent
	{
		public ShipyardSlotActivated(int slot)
		{
			Slot = slot;
		}

		public int Slot { get; }
	}
}
