namespace zenvevan.Models
{
    /// <summary>
    /// One task tag in the tag filter of a plan detail page.
    /// </summary>
    public class Tag
    {
        public string TagName { get; set; }
        public bool IsSelected { get; set; }
    }
}
