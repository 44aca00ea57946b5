/*
 * Plan states numbered 1 to 4, with NotAvailable set apart at 10.
 */
namespace zenvevan.Models
{
    public enum PlanStatus
    {
        Active = 1,
        Completed = 2,
        Cancelled = 3,
        Inactive = 4,
        NotAvailable = 10
    }
}
