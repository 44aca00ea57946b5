namespace zenvevan.Models.Users
{
    /// <summary>
    /// Entry of TaskModel.MemberList. No member of it is read.
    /// </summary>
    public class Member
    {
    }
}
