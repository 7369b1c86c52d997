namespace Utils.GamesService
{
	/// <summary>
	/// The value indexes the games-service logo array in Options, so the order must stay.
	/// </summary>
	public enum GamesServicePlatform
	{
		GooglePlayGames,
		GameCenter
	}
}
