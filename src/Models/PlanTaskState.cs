namespace zenvevan.Models
{
    /// <summary>
    /// Task states as the user home page groups them; the values follow PlanTaskStatus.
    /// </summary>
    public enum PlanTaskState
    {
        NotStarted = 1,
        Active = 2,
        InProgress = 3,
        Completed = 4
    }
}
