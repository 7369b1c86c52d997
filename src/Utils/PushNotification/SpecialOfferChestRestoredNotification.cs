/*
 * Schedules at most one push notification, for the first special-offer chest still restoring, so
 * that it fires when restoration ends. The delay is the chest's restoration expiry minus the
 * current realtime since startup, both taken from injected services.
 */
using System.Collections.Generic;
using Data.SpecialOffer;
using SpecialOffers;
using Services;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    public class SpecialOfferChestRestoredNotification : PushNotificationBase
    {
        [SerializeField] private string _textId = "%SP_CHEST_RESTORED_TEXT%";
        [SerializeField] private string _actionName = "Space Arena";

        [Inject] private SpecialOfferService _specialOfferService;
        [Inject] private ITimeService _timeService;

        protected  override NotificationData[] ProcessNotifications()
        {
            var notifications = new List<NotificationData>();

            var chest = _specialOfferService.GetFirstChestOnRestoration();
            if (chest == null)
            {
                return notifications.ToArray();
            }

            // For example, an expiry of 5000 and a current time of 3200 give a delay of 1800,
            // truncated to int when passed on.
            var timeLeft = chest.ChestRestorationExpiredTime - _timeService.RealtimeSinceStartup;
            notifications.Add(new NotificationData(id, GetLocalizedTextString(_textId), _actionName, (int) timeLeft));
            return notifications.ToArray();
        }

        public override void DrawInspector() { }
    }
}
