// Stands in for Plugin.LocalNotification.NotificationCenter: showing a notification raises Shown, which the Phone prints.
using System;

namespace Plugin.LocalNotification
{
    public class NotificationCenter
    {
        public static NotificationCenter Current { get; } = new NotificationCenter();

        // Hook for the Phone: raised with each notification shown.
        public static event Action<NotificationRequest> Shown;

        public bool Show(NotificationRequest notificationRequest)
        {
            Shown?.Invoke(notificationRequest);
            return true;
        }
    }
}
