/*
 * Plan detail kinds numbered 0 to 3, so InactivePlan is the default value.
 */
namespace zenvevan.Models
{
    public enum TypePlanDetail
    {
        InactivePlan = 0,
        ActivePlan = 1,
        CompletedPlan = 2,
        CancelledPlan = 3
    }
}
