/*
 * Four menu choices, numbered 0 to 3: assigned or unassigned users and groups.
 */
namespace zenvevan.Views.ManageTaskUsers
{
    public enum UserMenu
    {
        AssignedUsers = 0,
        AssignedGroups = 1,
        UnassignedUsers = 2,
        UnassignedGroups = 3
    }
}
