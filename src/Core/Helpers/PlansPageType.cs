namespace zenvevan.Core.Helpers
{
    /// <summary>
    /// Page type a plan list hands to its view model in PageItemType, which picks how the list is
    /// narrowed (see Core.Extensions.Enums.PageType).
    /// </summary>
    public static class PlansPageType
    {
        public const int CancelledPlanPage = 6;
    }
}
