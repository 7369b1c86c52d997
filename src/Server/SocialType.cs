namespace Server {
	/// <summary>
	/// Social network the player is signed in with; sent to the server by name.
	/// </summary>
	public enum SocialType {
		None,
		Facebook,
		Vkontakte
	}
}
