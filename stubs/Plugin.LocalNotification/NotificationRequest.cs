// Stands in for Plugin.LocalNotification.NotificationRequest: the notification to show.
namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}
