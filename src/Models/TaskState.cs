namespace zenvevan.Models
{
    /// <summary>
    /// Task states under the names the task view models use. Values are task.status as
    /// PlanTaskStatus numbers them. Constants rather than an enum, so they compare with an int
    /// State with or without a cast.
    /// </summary>
    public static class TaskState
    {
        public const int Cancelled = 1;
        public const int OnHold = 2;
        public const int Started = 3;
        public const int Finished = 4;
    }
}
