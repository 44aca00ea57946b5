/*
 * Menu entries with implicit values counting from 0, so reordering them changes their numbers.
 */
namespace zenvevan.Models
{
    public enum MenuItemType
    {
        Home,
        Profile,
        Plans,
        Users,
        Chat,
        CompletedPlans,
        CancelledPlans,
        Notification,
        NotificationInbox
    }
}
