using System;
using System.Collections.Generic;

namespace RestaurantApp.ExternalRatings
{
    /// <summary>
    /// The rating services a place can be found on.
    /// </summary>
    public enum ReviewSource
    {
        Facebook,
        Foursquare,
        Google,
        Yelp,
        Zomato
    }

    /// <summary>
    /// One place as found on a rating service, with its rating and, once looked up, its reviews.
    /// </summary>
    public class ExternalRestaurantObject
    {
        public ReviewSource RatingSource { get; set; }
        public string Id { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public double Rating { get; set; }
        public int RatingCount { get; set; }
        public string RatingColor { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Metres from the point that was searched.
        /// </summary>
        public double Distance { get; set; }
        public List<ExternalReviewObject> Reviews { get; set; }
    }

    public class ExternalReviewObject
    {
        public ReviewSource Source { get; set; }
        public string UserName { get; set; }
        public string UserPhoto { get; set; }
        public double Rating { get; set; }
        public string Review { get; set; }
        public DateTime Date { get; set; }
    }

    public class GeoCoordinates
    {
        private const double EarthRadiusMetres = 6371000;

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Great-circle distance in metres between two points (haversine formula).
        /// </summary>
        public static double CalculateDistance(GeoCoordinates from, GeoCoordinates to)
        {
            var lat1 = ToRadians(from.Latitude);
            var lat2 = ToRadians(to.Latitude);
            var dLat = lat2 - lat1;
            var dLon = ToRadians(to.Longitude - from.Longitude);

            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
