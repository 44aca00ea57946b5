/*
 * Group or user member kinds; values start at 1, leaving 0 unnamed.
 */
namespace zenvevan.Models
{
    public enum MemberType
    {
        Group = 1,
        User = 2
    }
}
