/*
 * Sends one comeback notification with a randomly chosen timer, and only for premium players with
 * at least one timer.
 */
using System.Linq;
using Data;
using ModestTree;
using Zenject;

namespace Utils.PushNotification
{
    public class UserComebackPremiumPushNotification : UserComebackPushNotification
    {
        [Inject] private PlayerData _playerData;
        
        protected override NotificationData[] ProcessNotifications()
        {
            var availableTimerItems = Timers.ToList();
            if (!_playerData.IsPremium ||  availableTimerItems.IsEmpty())
            {
                return new NotificationData[0];
            }

            // The chosen timer supplies the text, action name and time of the single notification.
            TimeStringActionData selectedTimer = availableTimerItems.GetRandomItem();

            var notification = new NotificationData(
                id, GetLocalizedTextString(selectedTimer.TextStringId), selectedTimer.ActionNameStringId, selectedTimer.TimeData);

            return new[]
            {
                notification,
            };
        }
    }
}
