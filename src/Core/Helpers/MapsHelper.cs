using System.Threading.Tasks;
using Xamarin.Essentials;

namespace zenvevan.Core.Helpers
{
    public static class MapsHelper
    {
        /// <summary>
        /// Opens the device's maps app at the given point. Callers do not wait for it.
        /// </summary>
        public static Task ExecuteMapApp(double latitude, double longitude)
        {
            return Map.OpenAsync(latitude, longitude);
        }
    }
}
