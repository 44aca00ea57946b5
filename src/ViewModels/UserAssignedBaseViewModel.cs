namespace zenvevan.ViewModels
{
    /// <summary>
    /// One user row in the assigned-users and group lists. Name is "Name Surname".
    /// </summary>
    public class UserAssignedBaseViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Phone { get; set; }

        public string ProfilePhotoUrl { get; set; }

        public bool Active { get; set; }
    }
}
