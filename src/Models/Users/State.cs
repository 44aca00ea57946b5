namespace zenvevan.Models.Users
{
    /// <summary>
    /// State or province of a client user. No member of it is read.
    /// </summary>
    public class State
    {
    }
}
