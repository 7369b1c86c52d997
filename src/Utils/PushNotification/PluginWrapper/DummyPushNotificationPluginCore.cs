/*
 * Placeholder core whose Init reports success at once with an empty error and whose registration
 * only logs, so the controller's flow runs without a native plugin.
 */
namespace Utils.PushNotification.PluginWrapper
{
	using System;

	public class DummyPushNotificationPluginCore : AbstractPushNotificationPluginCore
	{
		public override void Init(object data, Action<bool, string> onInitCallback)
		{
			onInitCallback.Invoke(true, string.Empty);
		}

		public override void RegisterNotification(int id, string text, string actionName, int releaseTimeInSeconds)
		{
			base.RegisterNotification(id, text, actionName, releaseTimeInSeconds);
		}

		public override void UnregisterNotifications()
		{
		}
	}
}
