/*
 * One per GameObject, owning the notification components beside it. Awake initializes the plugin
 * wrapper, collects and initializes those components, then clears anything already scheduled.
 * Pausing registers all notifications and resuming removes them, while destroy registers them
 * before tearing down. The remaining public methods are debug helpers.
 */
namespace Utils.PushNotification
{
	using System;
	using UnityEngine;
	using PluginWrapper;

	[DisallowMultipleComponent]
	public class PushNotificationController : BehaviourSingleton<PushNotificationController>
	{
		private const int CheatReleaseTime = 20;
		private PushNotificationBase[] _notifications;	

		protected override void Awake()
		{ 
			base.Awake();

			Init();
		}

		void OnDestroy()
		{
			Deinit();
		}

		public void Init()
		{
			PushNotificationPluginWrapper.Instance.Init(OnPluginInitCallback);

			_notifications = GetComponents<PushNotificationBase>();
			foreach (var notification in _notifications) notification.Init();
			// Clears what an earlier pause or shutdown scheduled.
			RemoveRegisteredNotifications();
		}

		public void Deinit()
		{
			// This must run before the components are deinitialized and the array is nulled,
			// because registration iterates that array.
			RegisterNotifications();
			foreach (var notification in _notifications) notification.Deinit();
			_notifications = null;
		}

		private void OnApplicationPause(bool isPaused)
		{
			if(isPaused == false)
				RemoveRegisteredNotifications();
			else
				RegisterNotifications();
		}

		private void RegisterNotifications()
		{
			foreach (var notification in _notifications) notification.RegisterNotifications();
			Debug.Log("Push Notifications Was Registered !");
		}

		private void RemoveRegisteredNotifications()
		{
			PushNotificationPluginWrapper.Instance.RemoveRegisteredNotifications();
			Debug.Log("Push Notifications Was Removed !");
		}

		private void OnPluginInitCallback(bool success, string errorDesc)
		{
			if (success)
				Debug.Log("Push Notification Wrapper Was Inited !!!");
			else
				Debug.Log("Error In Push Notification Plugin Wrapper !!! " + errorDesc);
		}

		public void SendTestPushAfter(string seconds)
		{
			// Goes straight to the wrapper with id 1, skipping the enabled check and the daytime
			// shift; int.Parse throws on non-numeric input.
			PushNotificationPluginWrapper.Instance.RegisterNotification(new NotificationData(1, "Test Push", "Test Push Name", int.Parse(seconds)));
		}

		public void ReduceTestPushTime()
		{
			var testPushNotif = Array.FindLast(_notifications, n => n is TestNotification) as TestNotification;
			if (testPushNotif != null)
			{
				testPushNotif.ReleaseTime = CheatReleaseTime;
				testPushNotif.Enabled = true;
			}
		}

		public void ReduceUserComebackPushTime()
		{
			var userComebackPush = Array.FindLast(_notifications, n => n is UserComebackPushNotification) as UserComebackPushNotification;
			if (userComebackPush != null)
			{
				int time = 0;
				// Delays become cumulative: three entries get 20, 40 and 60 seconds, though
				// registration may still shift them into daytime.
				foreach(var timer in userComebackPush.Timers)
				{
					time += CheatReleaseTime;
					timer.TimeData = time;
				}
				userComebackPush.Enabled = true;
			}
			Debug.Log("UserComebackPushTime Reduced");
		}
	}
}
