/*
 * Recipient scope: Both is 1, then Users 2 and Groups 3.
 */
namespace zenvevan.Models
{
    public enum SendTo
    {
        Both = 1,
        Users = 2,
        Groups = 3
    }
}
