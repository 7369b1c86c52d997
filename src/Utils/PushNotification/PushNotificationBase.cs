/*
 * Base component for one kind of local notification. The controller calls Init once, then
 * RegisterNotifications at pause or shutdown. That call asks the subclass for notifications only
 * when it is enabled, skips negative delays, shifts each delay into daytime and passes a copy to
 * the plugin wrapper.
 */
namespace Utils.PushNotification
{
	using System;
	using UnityEngine;
	using PluginWrapper;
	using Utils.Localization;

	public abstract class PushNotificationBase : MonoBehaviour
	{
		[SerializeField]
		protected bool _enabled;
		[SerializeField]
		protected int id;

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public virtual void Init() { }

		public virtual void Deinit() { }

		protected abstract NotificationData[] ProcessNotifications();

		protected string GetLocalizedTextString(string textId)
		{
			return Localizer.Instance.Convert(textId);
		}

		public NotificationData[] GetNotifications()
		{
			return _enabled ? ProcessNotifications() : new NotificationData[0];
		}

		public void RegisterNotifications()
		{
			var notifications = GetNotifications();
			foreach (var notification in notifications)
			{
				// Negative delays are skipped; a delay of zero is still scheduled.
				if (notification.ReleaseTimeInSeconds < 0)
				{
					continue;
				}

				var releaseTime = MoveToMorningIfNeed(notification.ReleaseTimeInSeconds, DateTime.Now.ToLocalTime());
				var pluginNotification = new NotificationData(notification.Id, notification.Text, notification.ActionName, releaseTime);
				PushNotificationPluginWrapper.Instance.RegisterNotification(pluginNotification);
			}
		}

		/// <summary>
		/// Delays that land before 10:00 move to 10:00 that day, and those after 22:00 move to
		/// 10:00 the next day; exactly 22:00 stays. Example: now 20:00 plus 3 hours gives 23:00,
		/// moved to 10:00 next day, returning 50400.
		/// </summary>
		public static int MoveToMorningIfNeed(int releaseTime, DateTime currentTime)
		{
			TimeSpan timeToRelease = TimeSpan.FromSeconds(releaseTime);
			DateTime targetTime = currentTime + timeToRelease;

			if (targetTime.TimeOfDay < TimeSpan.FromHours(10))
			{
				targetTime = targetTime.Date + TimeSpan.FromHours(10);
			}
			else if (targetTime.TimeOfDay > TimeSpan.FromHours(22))
			{
				targetTime = targetTime.Date + TimeSpan.FromHours(24 + 10);
			}

			return (int)(targetTime - currentTime).TotalSeconds;
		}

		public virtual void DrawInspector() { }
	}
}
