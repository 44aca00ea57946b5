// Stands in for Plugin.Toast.Abstractions.ToastLength: how long a toast stays.
namespace Plugin.Toast.Abstractions
{
    public enum ToastLength
    {
        Long
    }
}
