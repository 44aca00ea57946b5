using zenvevan.Models.Business;

namespace zenvevan.Models.Users
{
    /// <summary>
    /// Group of client users, with the members of GroupDeprecated.
    /// </summary>
    public class Group : GroupDeprecated
    {
    }
}
