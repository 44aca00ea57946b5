namespace zenvevan.Models
{
    /// <summary>
    /// Entry of the side menu. Id, cast to int, picks the page to open.
    /// </summary>
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
    }
}
