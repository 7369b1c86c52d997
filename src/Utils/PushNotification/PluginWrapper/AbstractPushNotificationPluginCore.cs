/*
 * Base for the platform notification cores. By default, registration only writes a formatted debug
 * log and unregistering does nothing, so overrides call base to keep the log.
 */
namespace Utils.PushNotification.PluginWrapper
{
	using UnityEngine;
	using Wrappers.PluginWrapper.Core;

	public abstract class AbstractPushNotificationPluginCore : AbstractPluginCore<object>
	{
		private static string DebugString = "ID : {0} Text : {1} / ActionName : {2} / ReleaseTime : {3}";

		public virtual void RegisterNotification(int id, string text, string actionName, int releaseTimeInSeconds)
		{
			Debug.Log("Registring Push : " + string.Format(DebugString, id, text, actionName, releaseTimeInSeconds));
		}

		public virtual void UnregisterNotifications()
		{
		}
	}
}
