/*
 * Schedules one notification for the first starter-pack chest being restored, due when its
 * restoration expiry time is reached on the time service's realtime clock; with no such chest it
 * returns nothing. The injected services must be set before registration runs.
 */
using System.Collections.Generic;
using Data.StarterPack;
using Services;
using Zenject;

namespace Utils.PushNotification
{
	public class StarterPackChestRestoredNotification : PushNotificationBase
	{
		private const string _textId = "%SP_CHEST_RESTORED_TEXT%";
		private const string _actionName = "Spaceship Battles";

		[Inject]
		private StarterPackService _starterPackService;
		[Inject]
		private ITimeService _timeService;

		protected override NotificationData[] ProcessNotifications()
		{
			var notifications = new List<NotificationData>();
			
			StarterPackData starterPackData = _starterPackService.GetFirstChestOnRestoration();
			if (starterPackData == null)
			{
				return notifications.ToArray();
			}

			float timeLeft = starterPackData.ChestRestorationExpiredTime - _timeService.RealtimeSinceStartup;

			notifications.Add(new NotificationData(id, GetLocalizedTextString(_textId), _actionName, (int) timeLeft));
			return notifications.ToArray();
		}
	}
}
