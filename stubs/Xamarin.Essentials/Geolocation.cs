// Stands in for Xamarin.Essentials Geolocation: the device position is a location the Phone sets.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        static Location lastKnown;

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(lastKnown);

        // Hook for the Phone: sets the device position (null: none known).
        public static void SetLocation(Location location)
        {
            lastKnown = location;
        }
    }
}
