using zenvevan.Core.Helpers;

namespace zenvevan.Core.Extensions
{
    public static class Enums
    {
        /// <summary>
        /// The PageItemType values the plan list pages set; ActivePlansViewModel narrows its
        /// plans by them.
        /// </summary>
        public static class PageType
        {
            public const int PlanSticks = 2;
            public const int CompletedSticks = 5;
            public const int CancelledSticks = PlansPageType.CancelledPlanPage;
        }
    }
}
