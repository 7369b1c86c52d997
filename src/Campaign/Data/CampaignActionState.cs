namespace Campaign.Data
{
	/// <summary>
	/// The state of one mission or reward hex in the player's progress; saved as its number.
	/// </summary>
	public enum CampaignActionState
	{
		Unavailable = 0,
		Available = 1,
		Completed = 2
	}
}
