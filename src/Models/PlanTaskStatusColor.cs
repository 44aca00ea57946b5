/*
 * Shares values 1 to 4 with PlanTaskStatus, adding Overdue as 5 and RequireAssitence as 6.
 */
namespace zenvevan.Models
{
    public enum PlanTaskStatusColor
    {
        Inactive = 1,
        Active = 2,
        InProgress = 3,
        Completed = 4,
        Overdue = 5,
        RequireAssitence = 6
    }
}
