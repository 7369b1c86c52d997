/*
 * Schedules a warning for the first available special offer, timed to fire _timeLeftMaxValue
 * seconds (default 7200) before the offer expires. No notification is produced when there is no
 * offer or when less time than that margin remains.
 */
using System.Collections.Generic;
using SpecialOffers;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    public class SpecialOfferWillBeExpiredNotification : PushNotificationBase
    {
        [SerializeField] private string _textId = "%SP_WILL_BE_EXPIRED_TEXT%";
        [SerializeField] private string _actionName = "Space Arena";
        [SerializeField] private int _timeLeftMaxValue = 7200; //two hours

        [Inject] private SpecialOfferService _specialOfferService;

        protected  override NotificationData[] ProcessNotifications()
        {
            var notifications = new List<NotificationData>();

            SpecialOffer specialOffer = _specialOfferService.GetFirstAvailableSpecialOffer(false);

            if (specialOffer == null)
            {
                return notifications.ToArray();
            }

            // For example, 10000 seconds left minus 7200 gives a delay of 2800 seconds, while 5000
            // left gives -2200 and nothing is scheduled.
            var timeLeft = (int) specialOffer.GetTimeLeft(false) - _timeLeftMaxValue;

            if (timeLeft > 0)
            {
                notifications.Add(new NotificationData(id, GetLocalizedTextString(_textId), _actionName, timeLeft));
            }

            return notifications.ToArray();
        }

        public override void DrawInspector() { }
    }
}
