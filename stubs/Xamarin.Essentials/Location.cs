// Stand-in for Xamarin.Essentials.Location and the map launch that starts from it
// (LocationExtensions.OpenMapsAsync, MapLaunchOptions, NavigationMode): a point on the earth, which
// the system's map app is asked to show; here the request is recorded.
using System;
using System.Globalization;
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

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum NavigationMode
    {
        None,
        Driving
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    public static class LocationExtensions
    {
        public static Task OpenMapsAsync(this Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            DeviceRequests.Record(string.Format(CultureInfo.InvariantCulture, "Map.OpenAsync {0},{1} {2} {3}",
                location.Latitude, location.Longitude, options?.Name, options?.NavigationMode ?? NavigationMode.None));
            return Task.CompletedTask;
        }
    }
}
