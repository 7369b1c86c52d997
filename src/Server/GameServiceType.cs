namespace Server {
	/// <summary>
	/// Games service the player is signed in with; sent to the server by name.
	/// </summary>
	public enum GameServiceType {
		None,
		GooglePlayGames,
		GameCenter
	}
}
