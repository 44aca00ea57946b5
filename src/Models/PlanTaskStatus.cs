namespace zenvevan.Models
{
    public enum PlanTaskStatus
    {
        /// <summary>
        /// Inactive is 1 here but 4 in PlanStatus, so do not cast between them.
        /// </summary>
        Inactive = 1,
        Active = 2,
        InProgress = 3,
        Completed = 4,
        /// <summary>
        /// Named by the inbox checks; the server's task.status runs 1 to 4, so no task has it.
        /// </summary>
        Restarted = 5
    }
}
