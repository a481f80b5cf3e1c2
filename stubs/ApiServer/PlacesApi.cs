// Stands in for the outside services the library asks about places, each under its own path
// prefix, over the seeded places (State.Places) and each service's own listing of them:
//   facebook/    Facebook's Graph API place search (graph.facebook.com)
//   foursquare/  Foursquare's venues search and venue details (api.foursquare.com)
//   googlemaps/  Google's Maps web services (maps.googleapis.com): nearby search, place details,
//                autocomplete and geocoding
//   googleapis/  Google's geolocation API (www.googleapis.com)
//   yelp/        Yelp's business search and reviews (api.yelp.com)
//   zomato/      Zomato's restaurant search and reviews (developers.zomato.com)
// A search finds the places whose name holds every word asked for within the radius (or distance)
// the request gives, 5000 metres when it gives none, nearest first. Keys and tokens are not checked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;

namespace ApiServer
{
    static class PlacesApi
    {
        const double DefaultRadius = 5000;

        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            app.MapGet("facebook/v2.10/search", (HttpContext c) =>
            {
                if (!Point(Query(c, "center"), out var lat, out var lon))
                    return Error(StatusCodes.Status400BadRequest, "center is required");
                return Reply(new
                {
                    data = Near("Facebook", Query(c, "q"), lat, lon, Radius(c, "distance")).Select(x => new
                    {
                        id = x.Listing.Id,
                        name = x.Place.Name,
                        link = x.Listing.Url,
                        overall_star_rating = x.Listing.Rating,
                        rating_count = x.Listing.RatingCount,
                        is_unclaimed = false,
                        location = new { latitude = x.Place.Latitude, longitude = x.Place.Longitude, street = x.Place.Address },
                    }),
                });
            });

            app.MapGet("foursquare/v2/venues/search", (HttpContext c) =>
            {
                // Only ll is accepted here, whereas Foursquare's venues search also accepts near,
                // a place name, in place of ll.
                if (!Point(Query(c, "ll"), out var lat, out var lon))
                    return Error(StatusCodes.Status400BadRequest, "ll is required");
                return Reply(new
                {
                    meta = new { code = 200 },
                    response = new { venues = Near("Foursquare", Query(c, "query"), lat, lon, Radius(c, "radius")).Select(x => new
                    {
                        id = x.Listing.Id,
                        name = x.Place.Name,
                        location = Venue(x.Place, (int)x.Metres),
                        stats = new { tipCount = x.Listing.Reviews.Count },
                    }) },
                });
            });
            // Tips newest first with sort=recent, else as listed.
            app.MapGet("foursquare/v2/venues/{id}", (HttpContext c, string id) =>
            {
                var (place, listing) = ById("Foursquare", id);
                if (place == null)
                    return Error(StatusCodes.Status404NotFound, "No such venue");
                var tips = Query(c, "sort") == "recent" ? listing.Reviews.OrderByDescending(r => r.Date).ToList() : listing.Reviews;
                return Reply(new
                {
                    meta = new { code = 200 },
                    response = new { venue = new
                    {
                        id,
                        name = place.Name,
                        canonicalUrl = listing.Url,
                        rating = listing.Rating,
                        ratingColor = listing.RatingColor,
                        location = Venue(place, null),
                        tips = new
                        {
                            count = tips.Count,
                            groups = tips.Count == 0 ? new object[0] : new object[] { new { type = "others", name = "All tips", count = tips.Count, items = tips.Select(t => new
                            {
                                text = t.Text,
                                createdAt = Unix(t.Date),
                                user = new
                                {
                                    firstName = t.Author.Split(' ', 2)[0],
                                    lastName = t.Author.Split(' ', 2).ElementAtOrDefault(1),
                                    // Foursquare splits a photo's address around its size: prefix + "100x100" + suffix.
                                    photo = t.Photo == null ? null : new { prefix = t.Photo.Substring(0, t.Photo.LastIndexOf('/') + 1), suffix = t.Photo.Substring(t.Photo.LastIndexOf('/')) },
                                },
                            }) } },
                        },
                    } },
                });
            });

            // Google answers 200 with a status: OK, ZERO_RESULTS, NOT_FOUND or INVALID_REQUEST.
            app.MapGet("googlemaps/maps/api/place/nearbysearch/json", (HttpContext c) =>
            {
                if (!Point(Query(c, "location"), out var lat, out var lon))
                    return Google("results");
                var type = Query(c, "type");
                // Google ranks nearby results by prominence unless rankby=distance is given, pages
                // them 20 at a time with a next_page_token, and matches keyword against more than
                // the name. Here the name or keyword is matched against the name alone, every
                // match within the radius comes in one reply, and the nearest comes first.
                return Google("results", Near("Google", Query(c, "name") ?? Query(c, "keyword"), lat, lon, Radius(c, "radius"))
                    .Where(x => type == null || x.Place.Types.Contains(type))
                    .Select(x => new
                    {
                        place_id = x.Listing.Id,
                        name = x.Place.Name,
                        rating = x.Listing.Rating,
                        geometry = new { location = new { lat = x.Place.Latitude, lng = x.Place.Longitude } },
                        vicinity = x.Place.Address,
                        types = x.Place.Types,
                    }));
            });
            // fields=a,b/c keeps only those fields of the result.
            app.MapGet("googlemaps/maps/api/place/details/json", (HttpContext c) =>
            {
                // With neither placeid nor place_id, this stub answers NOT_FOUND, whereas Google
                // answers INVALID_REQUEST.
                var (place, listing) = ById("Google", Query(c, "placeid") ?? Query(c, "place_id") ?? "");
                if (place == null)
                    return Reply(new { html_attributions = new object[0], status = "NOT_FOUND" });
                // Every review of the listing is returned, whereas Google's place details give at
                // most five.
                var result = JObject.FromObject(new
                {
                    place_id = listing.Id,
                    name = place.Name,
                    formatted_address = place.Address,
                    formatted_phone_number = place.Phone,
                    geometry = Geometry(place),
                    rating = listing.Rating,
                    reviews = listing.Reviews.Select(r => new { author_name = r.Author, rating = r.Rating, text = r.Text, time = Unix(r.Date) }),
                    types = place.Types,
                    url = listing.Url,
                    website = place.Website,
                }, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                // A path such as geometry/location keeps the whole geometry field here, viewport
                // included, whereas Google returns only the named sub-field.
                var fields = Query(c, "fields")?.Split(',').Select(f => f.Split('/')[0].Trim()).ToList();
                if (fields != null)
                    foreach (var property in result.Properties().Where(p => !fields.Contains(p.Name)).ToList())
                        property.Remove();
                return Reply(new { html_attributions = new object[0], result, status = "OK" });
            });
            // components=country:pt keeps the places of that country.
            app.MapGet("googlemaps/maps/api/place/autocomplete/json", (HttpContext c) =>
            {
                var input = Query(c, "input");
                // Only the text after the last colon counts. For "country:pt|country:es" this
                // keeps "es" alone, whereas Google filters on every country in the |-separated
                // list.
                var country = Query(c, "components")?.Split(':').Last();
                if (input == null)
                    return Google("predictions");
                // Every matching place is returned, whereas Google's autocomplete gives at most
                // five predictions.
                return Google("predictions", OnGoogle(input)
                    .Where(p => country == null || string.Equals(p.Place.Country, country, StringComparison.OrdinalIgnoreCase))
                    .Select(p => new
                    {
                        description = p.Place.Description,
                        place_id = p.Listing.Id,
                        reference = p.Listing.Id,
                        matched_substrings = Words(input).Select(w => new { offset = Find(p.Place.Description, w), length = w.Length }),
                        terms = Terms(p.Place.Description),
                        types = p.Place.Types,
                    }));
            });
            // address= finds the places holding every word, broadest first; latlng= the places the
            // point falls in, narrowest first.
            app.MapGet("googlemaps/maps/api/geocode/json", (HttpContext c) =>
            {
                var address = Query(c, "address");
                IEnumerable<Place> found;
                if (address != null)
                    found = OnGoogle(address).Select(p => p.Place).OrderByDescending(p => p.Radius);
                else if (Point(Query(c, "latlng"), out var lat, out var lon))
                    found = State.Places.Where(p => p.Services.ContainsKey("Google") && Metres(p, lat, lon) <= p.Radius).OrderBy(p => p.Radius);
                else
                    return Google("results");
                return Google("results", found.Select(p => new
                {
                    formatted_address = p.Description,
                    geometry = Geometry(p),
                    place_id = p.Services["Google"].Id,
                    types = p.Types,
                }));
            });

            // The posted body is never read, and the seeded device location is returned whatever
            // it holds. Google's geolocation service instead locates from the posted cell towers
            // and Wi-Fi access points, or from the caller's IP address.
            app.MapPost("googleapis/geolocation/v1/geolocate", () => State.DeviceLocation == null
                ? Error(StatusCodes.Status404NotFound, "notFound")
                : Reply(new { location = new { lat = State.DeviceLocation.Latitude, lng = State.DeviceLocation.Longitude }, accuracy = State.DeviceLocation.Accuracy }));

            app.MapGet("yelp/v3/businesses/search", (HttpContext c) =>
            {
                if (!double.TryParse(Query(c, "latitude"), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    || !double.TryParse(Query(c, "longitude"), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                    return Error(StatusCodes.Status400BadRequest, "latitude and longitude are required");
                // Yelp sorts by best_match unless sort_by says otherwise, and returns 20
                // businesses unless limit says otherwise. Here every match comes back, nearest
                // first, and total is that same count.
                var found = Near("Yelp", Query(c, "term"), lat, lon, Radius(c, "radius")).ToList();
                return Reply(new
                {
                    businesses = found.Select(x => new
                    {
                        id = x.Listing.Id,
                        name = x.Place.Name,
                        url = x.Listing.Url,
                        rating = x.Listing.Rating,
                        review_count = x.Listing.RatingCount,
                        coordinates = new { latitude = x.Place.Latitude, longitude = x.Place.Longitude },
                        distance = x.Metres,
                    }),
                    total = found.Count,
                });
            });
            app.MapGet("yelp/v3/businesses/{id}/reviews", (string id) =>
            {
                var (place, listing) = ById("Yelp", id);
                if (place == null)
                    return Error(StatusCodes.Status404NotFound, "BUSINESS_NOT_FOUND");
                // Every review of the listing is returned, whereas Yelp's reviews endpoint gives
                // at most three review excerpts.
                return Reply(new
                {
                    reviews = listing.Reviews.Select(r => new
                    {
                        rating = r.Rating,
                        text = r.Text,
                        time_created = r.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        user = new { name = r.Author, image_url = r.Photo },
                    }),
                    total = listing.Reviews.Count,
                });
            });

            app.MapGet("zomato/api/v2.1/search", (HttpContext c) =>
            {
                if (!double.TryParse(Query(c, "lat"), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    || !double.TryParse(Query(c, "lon"), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                    return Error(StatusCodes.Status400BadRequest, "lat and lon are required");
                var found = Near("Zomato", Query(c, "q"), lat, lon, Radius(c, "radius")).ToList();
                return Reply(new
                {
                    results_found = found.Count,
                    results_start = 0,
                    results_shown = found.Count,
                    restaurants = found.Select(x => new { restaurant = new
                    {
                        id = x.Listing.Id,
                        name = x.Place.Name,
                        url = x.Listing.Url,
                        location = new { address = x.Place.Address, latitude = x.Place.Latitude, longitude = x.Place.Longitude },
                        user_rating = new { aggregate_rating = x.Listing.Rating, rating_color = x.Listing.RatingColor, votes = x.Listing.RatingCount },
                    } }),
                });
            });
            app.MapGet("zomato/api/v2.1/reviews", (HttpContext c) =>
            {
                var (place, listing) = ById("Zomato", Query(c, "res_id") ?? "");
                if (place == null)
                    return Error(StatusCodes.Status404NotFound, "No such restaurant");
                return Reply(new
                {
                    reviews_count = listing.Reviews.Count,
                    reviews_start = 0,
                    reviews_shown = listing.Reviews.Count,
                    user_reviews = listing.Reviews.Select(r => new { review = new
                    {
                        rating = r.Rating,
                        review_text = r.Text,
                        timestamp = Unix(r.Date),
                        user = new { name = r.Author, profile_image = r.Photo },
                    } }),
                });
            });
        }

        /// <summary>JSON without the fields that have no value, as the services leave them out.</summary>
        static IResult Reply(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), "application/json");
        }

        /// <summary>Google's reply: the items under name and a status; no items = INVALID_REQUEST, with the list empty.</summary>
        static IResult Google(string name, IEnumerable<object> items = null)
        {
            var list = items?.ToList() ?? new List<object>();
            var reply = new JObject { ["html_attributions"] = new JArray(), ["status"] = items == null ? "INVALID_REQUEST" : list.Count > 0 ? "OK" : "ZERO_RESULTS" };
            reply[name] = JArray.FromObject(list, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            return Reply(reply);
        }

        /// <summary>The places the service lists whose name holds every word of name, within radius metres of the point, nearest first.</summary>
        static IEnumerable<(Place Place, Listing Listing, double Metres)> Near(string service, string name, double lat, double lon, double radius)
        {
            return State.Places
                .Where(p => p.Services.ContainsKey(service) && Holds(p.Name, name))
                .Select(p => (p, p.Services[service], Metres(p, lat, lon)))
                .Where(x => x.Item3 <= radius)
                .OrderBy(x => x.Item3);
        }

        /// <summary>The places Google lists whose name and address hold every word of text.</summary>
        static IEnumerable<(Place Place, Listing Listing)> OnGoogle(string text)
        {
            return State.Places.Where(p => p.Services.ContainsKey("Google") && Holds(p.Description, text)).Select(p => (p, p.Services["Google"]));
        }

        static (Place, Listing) ById(string service, string id)
        {
            var place = State.Places.FirstOrDefault(p => p.Services.TryGetValue(service, out var l) && l.Id == id);
            return (place, place?.Services[service]);
        }

        static double Radius(HttpContext c, string name)
        {
            return double.TryParse(Query(c, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var radius) ? radius : DefaultRadius;
        }

        /// <summary>"lat,lon" as the services write a point.</summary>
        static bool Point(string text, out double lat, out double lon)
        {
            var parts = (text ?? "").Split(',');
            lon = 0;
            return double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && parts.Length == 2 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
        }

        /// <summary>Metres from the place to the point (haversine).</summary>
        static double Metres(Place p, double lat, double lon)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat - p.Latitude) / 2), 2)
                + Math.Cos(Rad(p.Latitude)) * Math.Cos(Rad(lat)) * Math.Pow(Math.Sin(Rad(lon - p.Longitude) / 2), 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>The text's words: what lies between spaces, commas and ampersands.</summary>
        static IEnumerable<string> Words(string text)
        {
            return (text ?? "").Split(new[] { ' ', ',', '&' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Where word is in text, ignoring case and accents; -1 when it is not.</summary>
        static int Find(string text, string word)
        {
            return CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, word, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
        }

        static bool Holds(string text, string words)
        {
            return Words(words).All(w => Find(text, w) >= 0);
        }

        /// <summary>The description's comma-separated parts with their offsets.</summary>
        static IEnumerable<object> Terms(string description)
        {
            var offset = 0;
            foreach (var part in description.Split(", "))
            {
                yield return new { offset, value = part };
                offset += part.Length + 2;
            }
        }

        static object Geometry(Place p)
        {
            var dLat = p.Radius / 111320;
            var dLng = dLat / Math.Cos(p.Latitude * Math.PI / 180);
            return new
            {
                location = new { lat = p.Latitude, lng = p.Longitude },
                viewport = new
                {
                    northeast = new { lat = p.Latitude + dLat, lng = p.Longitude + dLng },
                    southwest = new { lat = p.Latitude - dLat, lng = p.Longitude - dLng },
                },
            };
        }

        static object Venue(Place p, int? metres)
        {
            return new { address = p.Address, lat = p.Latitude, lng = p.Longitude, distance = metres };
        }

        static long Unix(DateTime date)
        {
            return new DateTimeOffset(date).ToUnixTimeSeconds();
        }
    }
}
