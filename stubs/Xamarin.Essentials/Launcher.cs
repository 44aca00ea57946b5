// Stands in for Xamarin.Essentials Launcher and Map: what would open outside the app is handed to the Phone, which prints it.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        // Hook for the Phone: raised with the URI that was opened.
        public static event Action<string> Opened;

        public static Task OpenAsync(string uri)
        {
            Opened?.Invoke(uri);
            return Task.CompletedTask;
        }
    }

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
