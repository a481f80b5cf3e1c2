// Stands in for the outside services the library asks about places (Facebook's, Foursquare's,
// Google's, Yelp's and Zomato's): the places they know, each with its own listing on each service,
// and the position Google's geolocation gives this machine.
using System;
using System.Collections.Generic;

namespace ApiServer
{
    public partial class State
    {
        public List<Place> Places { get; set; } = new List<Place>();
        public DeviceLocation DeviceLocation { get; set; }
    }

    /// <summary>
    /// A place and its listings by service name (Facebook, Foursquare, Google, Yelp, Zomato); a
    /// service without a listing does not know the place.
    /// </summary>
    public class Place
    {
        public string Name { get; set; }
        public string Address { get; set; }
        /// <summary>ISO code of the country, e.g. "pt".</summary>
        public string Country { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres the place spans around its position (a street number, a city).</summary>
        public double Radius { get; set; } = 100;
        public List<string> Types { get; set; } = new List<string>();
        public string Phone { get; set; }
        public string Website { get; set; }
        public Dictionary<string, Listing> Services { get; set; } = new Dictionary<string, Listing>();

        public string Description => Name + ", " + Address;
    }

    /// <summary>A place as one service lists it: that service's id, link, rating and reviews.</summary>
    public class Listing
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public double? Rating { get; set; }
        public int? RatingCount { get; set; }
        public string RatingColor { get; set; }
        public List<PlaceReview> Reviews { get; set; } = new List<PlaceReview>();
    }

    public class PlaceReview
    {
        public string Author { get; set; }
        public string Photo { get; set; }
        public double? Rating { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
    }

    public class DeviceLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres.</summary>
        public double Accuracy { get; set; }
    }
}
