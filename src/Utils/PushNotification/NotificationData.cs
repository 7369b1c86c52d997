namespace Utils.PushNotification
{
	/// <summary>
	/// One local reminder: its id, text, action name, and delay in seconds from now.
	/// </summary>
	public class NotificationData
	{
		public NotificationData(int id, string text, string actionName, int releaseTimeInSeconds)
		{
			Id = id;
			Text = text;
			ActionName = actionName;
			ReleaseTimeInSeconds = releaseTimeInSeconds;
		}

		public int Id { get; private set; }
		public string Text { get; private set; }
		public string ActionName { get; private set; }
		public int ReleaseTimeInSeconds { get; private set; }
	}
}
