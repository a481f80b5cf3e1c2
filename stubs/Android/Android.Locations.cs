// Stands in for Android.Locations: the location manager of a phone that has no position fix yet, so
// it knows no last location and a requested single update does not come.
using Android.OS;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public long Time { get; set; }
    }

    public enum Accuracy
    {
        Fine = 1,
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public Location GetLastKnownLocation(string provider) => null;

        public void RequestSingleUpdate(Criteria criteria, ILocationListener listener, Looper looper)
        {
        }

        public void RemoveUpdates(ILocationListener listener)
        {
        }
    }
}
