namespace Data.SpecialOffer
{
	/// <summary>
	/// A starter pack's state for the player, as the server reports it: on sale, bought, or not offered.
	/// </summary>
	public enum StarterPackState
	{
		Unavailable,
		Available,
		Purchased
	}
}
