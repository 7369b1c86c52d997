namespace Server
{
	/// <summary>
	/// The backends ServerUrl knows; the SERVER_TYPE environment variable names one of them.
	/// </summary>
	public enum ServerType
	{
		Local,
		Development,
		Production,
		Default
	}
}
