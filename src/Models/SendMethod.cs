/*
 * Delivery channel: Both is 1, then App 2 and Sms 3.
 */
namespace zenvevan.Models
{
    public enum SendMethod
    {
        Both = 1,
        App = 2,
        Sms = 3
    }
}
