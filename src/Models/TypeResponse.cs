/*
 * Tags for kinds of response, covering plan activation, plan listings, documents, images, tasks,
 * notifications and histories.
 */
namespace zenvevan.Models
{
    public enum TypeResponse
    {
        /// <summary>
        /// Numbers run 1 to 32 without gaps; add new members at the end with the next number so
        /// existing values keep their meaning.
        /// </summary>
        ActivatedPlan = 1,
        ActivatedPlanByUser = 2,
        InactivePlans = 3,
        InactivePlanDetail = 4,
        GetDocumentsByIdPlan = 5,
        GetImagesByIdPlan = 6,
        GetHistoryActivatedPlanById = 7,
        GetHistoryPlanById = 8,
        GetGroupsPlanById = 9,
        GetCompletedPlans = 10,
        GetCancelledPlans = 11,
        GetActivePlanByIdAsync = 12,
        GetTaskActivePlan = 13,
        GetNotificationsAsync = 14,
        Plans = 15,
        ActiveTasks = 16,
        InactiveTasks = 17,
        /// <summary>
        /// Authomated and NonAuthomated take 18 and 19, between the task tags ActiveTasks,
        /// InactiveTasks and Task.
        /// </summary>
        Authomated = 18,
        NonAuthomated = 19,
        Task = 20,
        /// <summary>
        /// These four run in the same order as TypePlanDetail, so HistoryInactivePlan 21 minus 21
        /// gives InactivePlan 0, unlike PlanStatus order.
        /// </summary>
        HistoryInactivePlan = 21,
        HistoryActivePlan = 22,
        HistoryCompletedPlan = 23,
        HistoryCancelledPlan = 24,
        GetDocumentsByIdTask = 25,
        GetImagesByIdTask = 26,
        GetNotificationHistoryByCodeAsync = 27,
        GetSentNotificationsAsync = 28,
        NotificationHistorysAsync = 29,
        GetHistoryTaskById = 30,
        GetHistoryPlannedTaskById = 31,
        /// <summary>
        /// The trailing comma after the last member is legal C#, so a new member can go straight
        /// below.
        /// </summary>
        GetPlannedTaskById = 32,
    }
}
