namespace zenvevan.Models.Constants
{
    /// <summary>
    /// Role ids of the signed-in user that choose the shell: users get the user pages, and role 4
    /// (labelled supervisor) gets the admin pages.
    /// </summary>
    public enum Roles
    {
        User = 3,
        Admin = 4
    }
}
