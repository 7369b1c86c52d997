/*
 * iOS core that schedules nothing: registration only produces the base debug log, and Init and
 * unregistering are empty.
 */
namespace Utils.PushNotification.PluginWrapper
{
	using System;
	using UnityEngine;

	public class IOSPushNotificationPluginCore : AbstractPushNotificationPluginCore
	{ 
		public override void Init(object data, Action<bool, string> onInitCallback)
		{ 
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
