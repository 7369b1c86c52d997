// Stand-in for the Android local-notification plug-in (AndroidLocalNotification): records what is scheduled and cancelled (SdkStub.LocalNotificationsStandIn); nothing is shown.
using System.Collections.Generic;
using EngineStub;
using SdkStub;
using UnityEngine;

public static class AndroidLocalNotification
{
    public enum NotificationExecuteMode
    {
        Inexact,
        Exact,
        ExactAndAllowWhileIdle
    }

    /// <summary>Schedules a notification <paramref name="delay"/> seconds from now; a later one with the same id replaces it.</summary>
    public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor,
        bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "",
        NotificationExecuteMode executeMode = NotificationExecuteMode.Inexact)
    {
        // The colour, sound, vibrate, lights and big icon arguments are ignored here and only the
        // id, delay, title, message and mode are kept, unlike the plug-in, which hands them to the
        // Android notification it builds.
        LocalNotificationsStandIn.Schedule(new ScheduledNotification(id, delay, title, message, executeMode));
    }

    public static void CancelAllNotifications()
    {
        LocalNotificationsStandIn.CancelAll();
    }
}

namespace SdkStub
{
    public class ScheduledNotification
    {
        internal ScheduledNotification(int id, long delaySeconds, string title, string message,
            AndroidLocalNotification.NotificationExecuteMode executeMode)
        {
            Id = id;
            DelaySeconds = delaySeconds;
            Title = title;
            Message = message;
            ExecuteMode = executeMode;
        }

        public int Id { get; }
        public long DelaySeconds { get; }
        public string Title { get; }
        public string Message { get; }
        public AndroidLocalNotification.NotificationExecuteMode ExecuteMode { get; }

        public override string ToString() => "#" + Id + " in " + DelaySeconds + " s: " + Title + " / " + Message;
    }

    /// <summary>The notifications the device holds, as the plug-in scheduled them.</summary>
    public static class LocalNotificationsStandIn
    {
        private static readonly List<ScheduledNotification> s_scheduled = new List<ScheduledNotification>();

        static LocalNotificationsStandIn()
        {
            World.Resetting += () => s_scheduled.Clear();
        }

        public static IReadOnlyList<ScheduledNotification> Scheduled => s_scheduled;

        internal static void Schedule(ScheduledNotification notification)
        {
            s_scheduled.RemoveAll(n => n.Id == notification.Id);
            s_scheduled.Add(notification);
            Debug.Log("[Notifications] scheduled " + notification);
        }

        internal static void CancelAll()
        {
            s_scheduled.Clear();
            Debug.Log("[Notifications] cancelled all");
        }
    }
}
