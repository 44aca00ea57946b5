namespace zenvevan.Models
{
    /// <summary>
    /// A plan template as an item of the plans list, built from Business.Plan.
    /// </summary>
    public class Plans
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Image file of the plan type, "t{type}.png", or ApiConstants.NoIcon.
        /// </summary>
        public string Icon { get; set; }
        public int Order { get; set; }
        public int State { get; set; }
    }
}
