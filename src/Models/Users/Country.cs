namespace zenvevan.Models.Users
{
    /// <summary>
    /// Country of a client user. No member of it is read.
    /// </summary>
    public class Country
    {
    }
}
