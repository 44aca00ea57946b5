// Stands in for Xamarin.Essentials Map: opening the maps app is handed to the Phone, which prints where.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Map
    {
        // Hook for the Phone: raised with the "latitude,longitude" that the maps app was opened at.
        public static event Action<string> Opened;

        public static Task OpenAsync(double latitude, double longitude)
        {
            Opened?.Invoke(string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude));
            return Task.CompletedTask;
        }
    }
}
