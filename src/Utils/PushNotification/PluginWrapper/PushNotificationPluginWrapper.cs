/*
 * Singleton facade created in the static constructor. It hands the initializer and null plugin
 * data to the base wrapper, and forwards registration and removal calls to its Core.
 */
namespace Utils.PushNotification.PluginWrapper
{
	using Wrappers.PluginWrapper;

	public sealed class PushNotificationPluginWrapper : AbstractPluginWrapper<AbstractPushNotificationPluginCore, object>
	{
		private static PushNotificationPluginWrapper _instance;
		public static PushNotificationPluginWrapper Instance { get { return _instance; } }

		static PushNotificationPluginWrapper()
		{
			_instance = new PushNotificationPluginWrapper();
		}

		private PushNotificationPluginWrapper() { }

		public void RegisterNotification(NotificationData data)
		{
			// No shifting into daytime happens here; PushNotificationBase.RegisterNotifications
			// does that before calling in.
			Core.RegisterNotification(data.Id, data.Text, data.ActionName, data.ReleaseTimeInSeconds);
		}

		public void RemoveRegisteredNotifications()
		{
			Core.UnregisterNotifications();
		}

		protected override AbstractPluginInitializer<object> GetInitializer()
		{
			return new PushNotificationPluginInitializer();
		}

		protected override object GetPluginData()
		{
			return null;
		}
	}
}
