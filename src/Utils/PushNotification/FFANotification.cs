/*
 * Builds at most one FFA-ready notification, only when the player is level 5 or higher and the FFA
 * timer exceeds 30; the timer, truncated to whole seconds, becomes the delay, with localized text
 * and the raw action name.
 */
namespace Utils.PushNotification
{
	using System.Collections.Generic;
	using UnityEngine;

	public sealed class FFANotification : PushNotificationBase
	{
		[SerializeField]
		private string ffaReadyText;
		[SerializeField]
		private string actionReadyText;

		protected override NotificationData[] ProcessNotifications()
		{
			var notifications = new List<NotificationData>();

			if (Data.PlayerData.Instance.PlayerLevel >= 5 && Data.PlayerData.Instance.FfaTimer > 30)
				notifications.Add(new NotificationData(id, GetLocalizedTextString(ffaReadyText), actionReadyText, (int)Data.PlayerData.Instance.FfaTimer));

			return notifications.ToArray();
		}

		public override void DrawInspector() { }
	}
}
