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
        Completed = 4
    }
}
