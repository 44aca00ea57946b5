namespace zenvevan.Models.Users
{
    /// <summary>
    /// City of a client user. No member of it is read.
    /// </summary>
    public class City
    {
    }
}
