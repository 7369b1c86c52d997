/*
 * Turns the ship timers carried by TimersLoadedEvent into ship-ready notifications, with the
 * %PLAYER% placeholder replaced by the nickname. Init subscribes and Deinit unsubscribes. Each
 * event replaces the stored list, and ProcessNotifications converts the stored times into
 * remaining delays when registration runs.
 */
namespace Utils.PushNotification
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using UnityEngine;
	using Data;

	public sealed class ShipReadyNotification : PushNotificationBase
	{
		private const string PlayerLocaleKey = "%PLAYER%";

		[SerializeField]
		private string shipReadyText;
		[SerializeField]
		private string actionReadyText;

		private readonly List<NotificationData> _notifications = new List<NotificationData>();

		protected override NotificationData[] ProcessNotifications()
		{
			var localNotifications = from n in _notifications
									select new NotificationData(n.Id, n.Text, n.ActionName, (int)(n.ReleaseTimeInSeconds - Time.realtimeSinceStartup));

			return localNotifications.ToArray();
		}

		public override void Init()
		{
			base.Init();
			EventManager.Attach<TimersLoadedEvent>(OnTimersLoadedCallback);
		}

		public override void Deinit()
		{
			base.Deinit();
			EventManager.Detach<TimersLoadedEvent>(OnTimersLoadedCallback);
		}

		private void OnTimersLoadedCallback(TimersLoadedEvent e)
		{
			_notifications.Clear();
			foreach (var timer in e.Timers)
			{
				var localVal = GetLocalizedTextString(shipReadyText);
				if (localVal.Contains(PlayerLocaleKey))
				{
					localVal = localVal.Replace(PlayerLocaleKey, PlayerData.Instance.Nickname);
				}
				
				// Stored as an absolute time on the realtime clock. A 300-second timer loaded at
				// 100 becomes 400, so at pause time 250 ProcessNotifications yields 150; a time
				// already passed goes negative and is skipped.
				int time = (int)(timer.Value + Time.realtimeSinceStartup);
				_notifications.Add(new NotificationData(id + timer.Key, localVal, actionReadyText, time));
			}
		}

		public override void DrawInspector() { }
	}
}
