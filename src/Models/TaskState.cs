namespace zenvevan.Models
{
    /// <summary>
    /// Task states as the ints the server sends (the values of PlanTaskStatus); consts, so they
    /// compare with a task's int State with or without a cast.
    /// </summary>
    public static class TaskState
    {
        public const int Cancelled = 1;
        public const int OnHold = 2;
        public const int Started = 3;
        public const int Finished = 4;
        public const int Terminada = 4;

        /// <summary>
        /// Inactive tasks, left out of a cancelled plan's task list.
        /// </summary>
        public const int Archive = 1;
    }
}
