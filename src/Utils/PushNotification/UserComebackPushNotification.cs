/*
 * Emits one notification per serialized timer entry, with ids counting up from id, localized text,
 * the raw action-name id and TimeData as the delay. The controller can rewrite the timers through
 * Timers.
 */
namespace Utils.PushNotification
{
	using System.Collections.Generic;
	using UnityEngine;

	public class UserComebackPushNotification : PushNotificationBase
	{
		[SerializeField]
		private List<TimeStringActionData> _timers = new List<TimeStringActionData>();

		public IEnumerable<TimeStringActionData> Timers
		{
			get { return _timers; }
		}

		protected override NotificationData[] ProcessNotifications()
		{
			var notifications = new List<NotificationData>();
			int notifId = id;
			foreach (var data in _timers)
			{
				var notification = new NotificationData(notifId++, GetLocalizedTextString(data.TextStringId), data.ActionNameStringId, data.TimeData);
				notifications.Add(notification);
			}
			
			return notifications.ToArray();
		}

		public override void DrawInspector() { }
	}
}
