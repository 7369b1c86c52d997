namespace Services
{
	/// <summary>
	/// The clock that offer and trial end times are kept on: seconds since the game started, running on while the game
	/// is paused or slowed.
	/// </summary>
	public interface ITimeService
	{
		float RealtimeSinceStartup { get; }
	}
}
