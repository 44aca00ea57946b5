/*
 * Three-level measure of task users, none, some or all, valued 0 to 2.
 */
namespace zenvevan.Models
{
    public enum ConfirmationTaskUsers
    {
        None = 0,
        Some = 1,
        All = 2
    }
}
