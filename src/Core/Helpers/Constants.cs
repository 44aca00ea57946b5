namespace zenvevan.Core.Helpers
{
    /// <summary>
    /// Task states as the ints the server sends (the values of Models.PlanTaskStatus).
    /// Completed is the state DetailActivePlanPage leaves out of its active view and every status
    /// filter, beside the 4 (done) it names itself: the tasks not yet activated (1).
    /// </summary>
    public static class Constants
    {
        public const int InProgress = 3;
        public const int Completed = 1;
    }
}
