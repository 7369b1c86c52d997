/*
 * Android core that logs through the base class and then schedules a local notification. It passes
 * the given id, delay in seconds, action name and text, with a fixed color, fixed flags and
 * inexact timing.
 */
namespace Utils.PushNotification.PluginWrapper
{
	using System;
	using UnityEngine;

	public class AndroidPushNotificationPluginCore : AbstractPushNotificationPluginCore
	{
		public override void Init(object data, Action<bool, string> onInitCallback)
		{
		}

		public override void RegisterNotification(int id, string text, string actionName, int releaseTimeInSeconds)
		{
			base.RegisterNotification(id, text, actionName, releaseTimeInSeconds);
			AndroidLocalNotification.SendNotification(id, releaseTimeInSeconds, actionName, text, new Color32(255, 68, 68, 255), true, true, true, "", AndroidLocalNotification.NotificationExecuteMode.Inexact);
		}

		public override void UnregisterNotifications()
		{
			// Cancels all pending local notifications through the plugin rather than by id.
			AndroidLocalNotification.CancelAllNotifications();
		}
	}
}
