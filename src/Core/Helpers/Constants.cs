namespace zenvevan.Core.Helpers
{
    /// <summary>
    /// Task states as the ints the server sends (the values of Models.PlanTaskStatus).
    /// Completed is 1, the tasks not yet activated: DetailActivePlanPage leaves them out of its
    /// active view and every status filter (it names the done state, 4, itself).
    /// </summary>
    public static class Constants
    {
        public const int InProgress = 3;
        public const int Completed = 1;
    }
}
