/*
 * Warns 7200 seconds before the first available starter pack expires, measured on the time
 * service's realtime clock; the injected services must be set before registration.
 */
using System.Collections.Generic;
using Data.StarterPack;
using Services;
using Zenject;

namespace Utils.PushNotification
{
	public class StarterPackWillBeExpiredNotification : PushNotificationBase
	{
		private const string _textId = "%SP_WILL_BE_EXPIRED_TEXT%";
		private const string _actionName = "Spaceship Battles";
		private const int _timeLeftMaxValue = 7200;

		[Inject]
		private StarterPackService _starterPackService;
		[Inject]
		private ITimeService _timeService;

		protected override NotificationData[] ProcessNotifications()
		{
			var notifications = new List<NotificationData>();
			
			StarterPackData starterPackData = _starterPackService.GetFirstAvailableStarterPack();
			if (starterPackData == null)
			{
				return notifications.ToArray();
			}

			float timeLeft = starterPackData.ExpiredTime - _timeService.RealtimeSinceStartup;
			// Scheduled only when more than 7200 seconds remain: 10000 left gives a delay of 2800,
			// while 7000 left gives nothing.
			int notificationTime = (int)timeLeft - _timeLeftMaxValue;
			if (notificationTime > 0)
			{
				notifications.Add(new NotificationData(id, GetLocalizedTextString(_textId), _actionName, notificationTime));
			}
			
			return notifications.ToArray();
		}
	}
}
