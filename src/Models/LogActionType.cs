/*
 * Logged action kinds numbered 1 to 6, so default value 0 names none.
 */
namespace zenvevan.Models
{
    public enum LogActionType
    {
        Add = 1,
        Update = 2,
        Remove = 3,
        List = 4,
        ViewDetails = 5,
        Request = 6
    }
}
