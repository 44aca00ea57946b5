namespace zenvevan.Core.Helpers
{
    /// <summary>
    /// Task states as the ints the server sends (the values of Models.PlanTaskStatus).
    /// </summary>
    public static class Constants
    {
        public const int InProgress = 3;
        public const int Completed = 4;
    }
}
