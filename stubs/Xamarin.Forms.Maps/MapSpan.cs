// Stand-in for Xamarin.Forms.Maps.MapSpan: the region a map shows, a center and its height and width
// in degrees.
using System;

namespace Xamarin.Forms.Maps
{
    public class MapSpan
    {
        // Meters in one degree of latitude, on a sphere of the earth's mean radius (6371 km).
        const double MetersPerDegree = 6371000 * Math.PI / 180;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// The span whose height is twice the radius; its width covers the same ground, so it grows
        /// in degrees away from the equator.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            double longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
