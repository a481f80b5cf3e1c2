/*
 * Looks up one restaurant, given its name and coordinates, on Facebook, Foursquare, Google, Yelp
 * and Zomato, and merges the ratings found. GetRestaurantRatings starts one task per service and
 * waits for all of them. Each per-service method sends a search request through PerformRequest and
 * maps the JSON results to ExternalRestaurantObject items. It sets each item's Distance from the
 * given point and lets GetMatchedByNameOrClosestRestaurant pick one entry. Every service except
 * Facebook then sends a second request for the picked entry's details or reviews. All requests
 * share one static HttpClient, and each service host is read from an environment variable once,
 * when the class is first used.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RestaurantApp.ExternalRatings
{
	/// <summary>
	/// A static class with no per-call state; every public method takes the name and coordinates
	/// directly and can be called on its own, outside GetRestaurantRatings.
	/// </summary>
	public static class ExternalRatingsManager
	{
		/// <summary>
		/// The one client used for every request; PerformRequest is its only user, so the five
		/// concurrent lookups started by GetRestaurantRatings all send through this instance.
		/// </summary>
		static HttpClient HttpClient { get; set; } = new HttpClient();

		#region Manage API Keys

		// The services' addresses: each setting, when set, takes the place of the service's own host.
		static readonly string FacebookUrl = Environment.GetEnvironmentVariable("GALVAFEN_FACEBOOK_URL") ?? "https://graph.facebook.com/";
		static readonly string FoursquareUrl = Environment.GetEnvironmentVariable("GALVAFEN_FOURSQUARE_URL") ?? "https://api.foursquare.com/";
		static readonly string GoogleMapsUrl = Environment.GetEnvironmentVariable("GALVAFEN_GOOGLE_MAPS_URL") ?? "https://maps.googleapis.com/";
		static readonly string YelpUrl = Environment.GetEnvironmentVariable("GALVAFEN_YELP_URL") ?? "https://api.yelp.com/";
		static readonly string ZomatoUrl = Environment.GetEnvironmentVariable("GALVAFEN_ZOMATO_URL") ?? "https://developers.zomato.com/";

		// Used this documentation https://developers.facebook.com/docs/places/web/search
		static string FacebookAccessToken => "YOUR_FACEBOOK_ACCESS_TOKEN";

		// Used this documentation https://developer.foursquare.com/docs/venues/search
		static string FoursquareClientId => "YOUR_FOURSQUARE_CLIENT_ID";

		/// <summary>
		/// Sent as client_secret, next to FoursquareClientId, on both Foursquare requests.
		/// </summary>
		static string FoursquareClientSecret => "YOUR_FOURSQUARE_CLIENT_SECRET";

		/// <summary>
		/// Sent as the m query parameter on both Foursquare requests.
		/// </summary>
		static string FoursquareMode => "foursquare";

		/// <summary>
		/// Sent as the v query parameter on both Foursquare requests.
		/// </summary>
		static string FoursquareVersion => "20170830";

		// Used this documentation https://developers.google.com/places/web-service/search
		static string GoogleKey => "YOUR_GOOGLE_API_KEY";

		// Used this documentation https://www.yelp.com/developers/documentation/v3/business_search -- https://www.yelp.com/developers/documentation/v3/access_token
		static string YelpClientId => "YOUR_YELP_CLIENT_ID";

		static string YelpClientSecret => "YOUR_YELP_CLIENT_SECRET";
		/// <summary>
		/// Scheme name for the Authorization header; combined with YelpAccessToken, both Yelp
		/// requests send a header of the form "BEARER token".
		/// </summary>
		static string YelpAccessTokenType => "BEARER";

		static string YelpAccessToken => "YOUR_YELP_ACCESS_TOKEN";

		static DateTime YelpAccessTokenExpirationDate { get; set; }

		// Used this documentation https://developers.zomato.com/documentation#!/
		static string ZomatoUserKey => "YOUR_ZOMATO_USER_KEY";

		#endregion

		#region Perform Request

		/// <summary>
		/// Sends a request and returns the response only when the status code is a success, so
		/// callers can parse the content without checking the status. Each caller wraps any
		/// exception from here in its own message naming the service and the restaurant.
		/// </summary>
		static async Task<HttpResponseMessage> PerformRequest(HttpRequestMessage request)
		{
			// Null is rejected before the shared client is touched.
			if (request == null) { throw new ArgumentNullException(nameof(request)); }

			HttpResponseMessage response = null;
			try
			{
				response = await HttpClient.SendAsync(request);
			}
			catch (Exception ex)
			{
				// Any send failure, such as a network error or timeout, is rethrown as a plain
				// Exception with the original kept as the inner exception.
				throw new Exception($"Unable to perform the request.", ex);
			}

			if (!response.IsSuccessStatusCode)
			{
				// The body is read before throwing so that the service's own error text, such as a
				// JSON error object on a 401, ends up in the exception message.
				var responseBody = await response.Content.ReadAsStringAsync();
				throw new Exception($"Failed to perform the request. Content: {responseBody}");
			}
			return response;
		}

		#endregion

		#region Logic

		/// <summary>
		/// Picks one entry from a service's search results. Null or empty input gives null, and a
		/// single entry is returned even if its name differs. Otherwise the first name equal to the
		/// query, ignoring case, wins. Failing that, the closest of the names that contain the
		/// query is chosen, or null if none does. Example: for "Luigi" with "Luigi's Pizza" at 300
		/// m, "Bar" at 50 m and "Luigi Express" at 120 m, there is no exact match, two names
		/// contain the query, and "Luigi Express" is returned.
		/// </summary>
		private static ExternalRestaurantObject GetMatchedByNameOrClosestRestaurant(IEnumerable<ExternalRestaurantObject> restaurantList, string restaurantName)
		{
			if (restaurantList == null) { return null; }

			if (restaurantList.Count() == 0) { return null; }
			// A lone result is trusted without comparing names, so a search that returns only one
			// nearby place always yields that place.
			if (restaurantList.Count() == 1) { return restaurantList.First(); }

			// Upper-casing with the invariant culture makes both comparisons below
			// case-insensitive in the same way on every machine culture.
			var upperCaseRestaurantName = restaurantName.ToUpperInvariant();
			// An exact name match takes precedence over distance: it is returned even when a
			// merely containing match is nearer.
			if (restaurantList.FirstOrDefault(query => query.Name.ToUpperInvariant() == upperCaseRestaurantName) != null) { return restaurantList.First(query => query.Name.ToUpperInvariant() == upperCaseRestaurantName); }

			var containingList = restaurantList.Where(query => query.Name.ToUpperInvariant().Contains(upperCaseRestaurantName));
			// Aggregate keeps the smaller Distance, and because it swaps only on strictly greater,
			// the earlier entry wins a tie.
			if (containingList.Any()) { return containingList.Aggregate((closest, next) => closest.Distance > next.Distance ? next : closest); }

			// Several results, but none with the query inside its name: callers treat this null as
			// "not found" and skip their second request.
			return null;
		}

		/// <summary>
		/// Runs the five service lookups concurrently and returns the entries that have a positive
		/// rating, ordered by the numeric value of RatingSource rather than by completion order. A
		/// service that throws or finds nothing is left out, so the list can be empty but is never
		/// null.
		/// </summary>
		public static async Task<List<ExternalRestaurantObject>> GetRestaurantRatings(string restaurantName, double restaurantLatitude, double restaurantLongitude)
		{

			#region Ensures
			if (string.IsNullOrWhiteSpace(restaurantName)) { throw new ArgumentException("The restaurant name must not be emtpy.", nameof(restaurantName)); }
			// Only the exact pair (0, 0) is rejected; a point with one coordinate at zero, on the
			// equator or the prime meridian, is accepted.
			if (restaurantLatitude == 0 && restaurantLongitude == 0) { throw new ArgumentException("The restaurant coordinates must not be 0."); }
			#endregion

			await Task.Yield(); // To make the rest of the code asynchronous.

			#region Query HTTP

			// https://developers.facebook.com/docs/places/
			var facebookTask = new Task<ExternalRestaurantObject>(() =>
			{
				// Result waits synchronously on the task's pool thread, and any exception,
				// including the AggregateException it raises, is swallowed so one failing service
				// cannot fault the combined wait below.
				try
				{
					return GetRestaurantRatingsFromFacebook(restaurantName, restaurantLatitude, restaurantLongitude).Result;
				}
				catch (Exception) { }
				// Null marks "no data from this service" and is filtered out after the wait.
				return null;
			});

			// https://developer.foursquare.com/overview/
			var foursquareTask = new Task<ExternalRestaurantObject>(() =>
			{
				try
				{
					// Same pattern as the Facebook task: any failure in the two Foursquare
					// requests ends as null.
					return GetRestaurantRatingsFromFoursquare(restaurantName, restaurantLatitude, restaurantLongitude).Result;
				}
				catch (Exception) { }
				return null;
			});

			// https://developers.google.com/places/web-service/search
			var googleTask = new Task<ExternalRestaurantObject>(() =>
			{
				try
				{
					return GetRestaurantRatingsFromGoogle(restaurantName, restaurantLatitude, restaurantLongitude).Result;
				}
				catch (Exception) { }
				return null;
			});

			// https://www.yelp.com/developers/v3/manage_app?database=true
			var yelpTask = new Task<ExternalRestaurantObject>(() =>
			{
				try
				{
					return GetRestaurantRatingsFromYelp(restaurantName, restaurantLatitude, restaurantLongitude).Result;
				}
				catch (Exception) { }
				return null;
			});

			// Zomato follows the same pattern; any exception inside, including one raised while
			// reading an unexpected response shape, ends as null here.
			var zomatoTask = new Task<ExternalRestaurantObject>(() =>
			{
				try
				{
					return GetRestaurantRatingsFromZomato(restaurantName, restaurantLatitude, restaurantLongitude).Result;
				}
				catch (Exception) { }
				return null;
			});

			// Tasks built with new Task are not running yet; Start schedules each on the default
			// scheduler so all five run at once, and without it the wait below would never finish.
			facebookTask.Start();
			foursquareTask.Start();
			googleTask.Start();
			yelpTask.Start();
			zomatoTask.Start();

			// Because every task body catches its own exceptions, the tasks normally finish
			// successfully and this wait completes once the slowest service answers.
			await Task.WhenAll(facebookTask, foursquareTask, googleTask, yelpTask, zomatoTask);

			// Rating > 0 drops entries whose rating was missing and defaulted to -1, or was 0. For
			// example, a Foursquare venue whose details lacked a rating gets -1 and is dropped
			// even if it carried reviews.
			return new[] { facebookTask, foursquareTask, googleTask, yelpTask, zomatoTask }.Where(query => !query.IsFaulted && query.Result != null && query.Result.Rating > 0)
				.Select(query => query.Result)
				.OrderBy(query => query.RatingSource).ToList();
			#endregion
		}

		#region Facebook
		// https://developers.facebook.com/docs/places/web/
		public static async Task<ExternalRestaurantObject> GetRestaurantRatingsFromFacebook(string restaurantName, double restaurantLatitude, double restaurantLongitude)
		{

			#region Ensures
			// Each per-service method repeats the argument checks, because it can be called
			// directly as well as from GetRestaurantRatings.
			if (string.IsNullOrWhiteSpace(restaurantName)) { throw new ArgumentException("The restaurant name must not be emtpy.", nameof(restaurantName)); }
			if (restaurantLatitude == 0 && restaurantLongitude == 0) { throw new ArgumentException("The restaurant coordinates must not be 0."); }
			#endregion

			await Task.Yield(); // To make the rest of the code asynchronous.

			#region Query HTTP
			// The invariant culture always gives a dot decimal separator; under a culture with a
			// comma separator, 48.5 would print as "48,5" and corrupt the comma-separated center
			// parameter.
			var restaurantLatitudeString = restaurantLatitude.ToString(CultureInfo.InvariantCulture);
			var restaurantLongitudeString = restaurantLongitude.ToString(CultureInfo.InvariantCulture);

			// Searches places within 1000 metres of the point, and the fields list requests the
			// values read below, including is_unclaimed, overall_star_rating, rating_count and
			// location.
			var requestUri = $"{FacebookUrl}v2.10/search?type=place&q={restaurantName}&center={restaurantLatitudeString},{restaurantLongitudeString}&distance=1000&access_token={FacebookAccessToken}&fields=bio,category,current_location,description,is_unclaimed,link,location,name,overall_star_rating,rating_count,verification_status";

			HttpResponseMessage response = null;
			try
			{
				response = await PerformRequest(new HttpRequestMessage(HttpMethod.Get, requestUri));
			}
			catch (Exception ex)
			{
				// Inside GetRestaurantRatings this wrapped exception is caught by the task and
				// turns into a null result.
				throw new Exception($"Unable to get the restaurants list from Facebook services for '{restaurantName}' at lat {restaurantLatitude} lon {restaurantLongitude}.", ex);
			}

			var data = JObject.Parse(await response.Content.ReadAsStringAsync());

			var restaurantsCoordinates = new GeoCoordinates { Latitude = restaurantLatitude, Longitude = restaurantLongitude };

			// Entries with is_unclaimed set to true are skipped. Missing values default to "" for
			// text, -1 for rating and count, and 0 for coordinates, and a -1 rating is later
			// removed by the positive-rating filter.
			var restaurantsList = data["data"]?.Where(query => (bool)query["is_unclaimed"] == false).Select(query => new ExternalRestaurantObject
			{
				RatingSource = ReviewSource.Facebook,

				Id = (string)query["id"] ?? "",
				Url = (string)query["link"] ?? "",
				Name = (string)query["name"] ?? "",
				Rating = (double)(query["overall_star_rating"] ?? -1),
				RatingCount = (int)(query["rating_count"] ?? -1),

				Latitude = (double)(query["location"]?["latitude"] ?? 0),
				Longitude = (double)(query["location"]?["longitude"] ?? 0)
			}).ToList();

			foreach (var restaurant in restaurantsList)
			{
				// Distance from the searched point is computed for every entry, because the picker
				// uses it to choose among names that merely contain the query.
				restaurant.Distance = GeoCoordinates.CalculateDistance(restaurantsCoordinates, new GeoCoordinates { Latitude = restaurant.Latitude, Longitude = restaurant.Longitude });
			}
			#endregion

			// Facebook stops here and returns the picked entry, or null; no second request is made
			// for reviews.
			return GetMatchedByNameOrClosestRestaurant(restaurantsList, restaurantName);
		}
		#endregion

		#region Foursquare
		// https://developer.foursquare.com/docs/api/venues/search
		public static async Task<ExternalRestaurantObject> GetRestaurantRatingsFromFoursquare(string restaurantName, double restaurantLatitude, double restaurantLongitude)
		{

			#region Ensures
			if (string.IsNullOrWhiteSpace(restaurantName)) { throw new ArgumentException("The restaurant name must not be emtpy.", nameof(restaurantName)); }
			if (restaurantLatitude == 0 && restaurantLongitude == 0) { throw new ArgumentException("The restaurant coordinates must not be 0."); }
			#endregion

			await Task.Yield(); // To make the rest of the code asynchronous.

			#region Query HTTP
			var restaurantLatitudeString = restaurantLatitude.ToString(CultureInfo.InvariantCulture);
			var restaurantLongitudeString = restaurantLongitude.ToString(CultureInfo.InvariantCulture);

			// Searches around the point by name with no radius parameter; the rating is not part
			// of this response and is filled from the details request below.
			var requestUri = $"{FoursquareUrl}v2/venues/search?ll={restaurantLatitudeString},{restaurantLongitudeString}&query={restaurantName}&client_id={FoursquareClientId}&client_secret={FoursquareClientSecret}&m={FoursquareMode}&v={FoursquareVersion}";

			HttpResponseMessage response = null;
			try
			{
				response = await PerformRequest(new HttpRequestMessage(HttpMethod.Get, requestUri));
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurants list from Foursquare services for '{restaurantName}' at lat {restaurantLatitude} lon {restaurantLongitude}.", ex);
			}

			var data = JObject.Parse(await response.Content.ReadAsStringAsync());

			var restaurantsCoordinates = new GeoCoordinates { Latitude = restaurantLatitude, Longitude = restaurantLongitude };

			var restaurantsList = data["response"]?["venues"]?.Select(query => new ExternalRestaurantObject
			{
				RatingSource = ReviewSource.Foursquare,

				Id = (string)query["id"] ?? "",
				Name = (string)query["name"] ?? "",
				RatingCount = (int)(query["stats"]?["tipCount"] ?? -1), // Means "Reviews"

				Latitude = (double)(query["location"]?["lat"] ?? 0),
				Longitude = (double)(query["location"]?["lng"] ?? 0)
			}).ToList();

			foreach (var restaurantItem in restaurantsList)
			{
				restaurantItem.Distance = GeoCoordinates.CalculateDistance(restaurantsCoordinates, new GeoCoordinates { Latitude = restaurantItem.Latitude, Longitude = restaurantItem.Longitude });
			}
			#endregion

			var restaurant = GetMatchedByNameOrClosestRestaurant(restaurantsList, restaurantName);
			// Without a picked venue there is no Id for the details request, so the lookup ends
			// with null.
			if (restaurant == null) { return null; }

			#region Query HTTP II

			// Fetches the picked venue's details by Id; response and data are reused for this
			// second call.
			requestUri = $"{FoursquareUrl}v2/venues/{restaurant.Id}?sort=recent&client_id={FoursquareClientId}&client_secret={FoursquareClientSecret}&m={FoursquareMode}&v={FoursquareVersion}";

			try
			{
				response = await PerformRequest(new HttpRequestMessage(HttpMethod.Get, requestUri));
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurant info from Foursquare services for '{restaurant.Name}' ({restaurant.Id}) at lat {restaurant.Latitude} lon {restaurant.Longitude}.", ex);
			}

			data = JObject.Parse(await response.Content.ReadAsStringAsync());

			// URL, rating and rating colour come from the details and are written onto the same
			// object the picker returned; a missing rating becomes -1.
			restaurant.Url = (string)data["response"]?["venue"]?["canonicalUrl"] ?? "";
			restaurant.Rating = (double)(data["response"]?["venue"]?["rating"] ?? -1);
			restaurant.RatingColor = (string)data["response"]?["venue"]?["ratingColor"] ?? "";

			// Reviews are read only when the tips count is above zero; otherwise Reviews is not
			// assigned here.
			if ((int)data["response"]?["venue"]?["tips"]?["count"] > 0)
			{
				// Only the items of the first tips group are turned into reviews.
				restaurant.Reviews = data["response"]?["venue"]?["tips"]?["groups"]?[0]?["items"]?.Select(query => new ExternalReviewObject
				{
					Source = ReviewSource.Foursquare,

					UserName = $"{query["user"]?["firstName"]} {query["user"]?["lastName"]}",
					UserPhoto = $"{query["user"]?["photo"]?["prefix"]}{((string)query["user"]?["photo"]?["suffix"]).Substring(1)}",
					Rating = -1,
					Review = (string)query["text"] ?? "",
					Date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((int)(query["createdAt"] ?? 0)).ToLocalTime() // UNIX timestamp based.
				}).ToList();
			}
			#endregion

			// The returned object combines the search fields with the rating and reviews from the
			// details request.
			return restaurant;
		}
		#endregion

		#region Google
		// https://developers.google.com/places/web-service/search
		public static async Task<ExternalRestaurantObject> GetRestaurantRatingsFromGoogle(string restaurantName, double restaurantLatitude, double restaurantLongitude)
		{

			#region Ensures
			if (string.IsNullOrWhiteSpace(restaurantName)) { throw new ArgumentException("The restaurant name must not be emtpy.", nameof(restaurantName)); }
			if (restaurantLatitude == 0 && restaurantLongitude == 0) { throw new ArgumentException("The restaurant coordinates must not be 0."); }
			#endregion

			await Task.Yield(); // To make the rest of the code asynchronous.

			#region Query HTTP
			var restaurantLatitudeString = restaurantLatitude.ToString(CultureInfo.InvariantCulture);
			var restaurantLongitudeString = restaurantLongitude.ToString(CultureInfo.InvariantCulture);

			// The braces interpolate the literal 1000, giving a 1000-metre radius; results are
			// limited to the restaurant type and filtered by name.
			var requestUri = $"{GoogleMapsUrl}maps/api/place/nearbysearch/json?key={GoogleKey}&location={restaurantLatitudeString},{restaurantLongitudeString}&radius={1000}&type=restaurant&name={restaurantName}";

			HttpResponseMessage response = null;
			try
			{
				response = await PerformRequest(new HttpRequestMessage(HttpMethod.Get, requestUri));
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurants list from Google services for '{restaurantName}' at lat {restaurantLatitude} lon {restaurantLongitude}.", ex);
			}

			// Only the results array is kept from the search response.
			var data = JObject.Parse(await response.Content.ReadAsStringAsync())["results"];

			// Google search results give no count, so RatingCount is not set.
			var restaurantsList = data?.Select(query => new ExternalRestaurantObject
			{
				RatingSource = ReviewSource.Google,

				Id = (string)query["place_id"] ?? "",
				Name = (string)query["name"] ?? "",
				Rating = (double)(query["rating"] ?? -1),

				Latitude = (double)(query["geometry"]?["location"]?["lat"] ?? 0),
				Longitude = (double)(query["geometry"]?["location"]?["lng"] ?? 0)
			}).ToList();

			var restaurantsCoordinates = new GeoCoordinates { Latitude = restaurantLatitude, Longitude = restaurantLongitude };
			foreach (var restaurantItem in restaurantsList)
			{
				restaurantItem.Distance = GeoCoordinates.CalculateDistance(restaurantsCoordinates, new GeoCoordinates { Latitude = restaurantItem.Latitude, Longitude = restaurantItem.Longitude });
			}
			#endregion

			var restaurant = GetMatchedByNameOrClosestRestaurant(restaurantsList, restaurantName);
			if (restaurant == null) { return null; }

			#region Query HTTP II

			// Fetches the picked place's details by its place_id.
			requestUri = $"{GoogleMapsUrl}maps/api/place/details/json?key={GoogleKey}&placeid={restaurant.Id}";

			try
			{
				response = await PerformRequest(new HttpRequestMessage(HttpMethod.Get, requestUri));
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurant info from Google services for '{restaurant.Name}' ({restaurant.Id}) at lat {restaurant.Latitude} lon {restaurant.Longitude}.", ex);
			}

			// data now holds the whole details object, so the result key below is read from its
			// root.
			data = JObject.Parse(await response.Content.ReadAsStringAsync());

			restaurant.Url = (string)data["result"]?["url"] ?? "";

			// Unlike Foursquare tips, Google reviews carry their own rating; Reviews becomes null
			// when the details contain no reviews.
			restaurant.Reviews = data["result"]?["reviews"]?.Select(query => new ExternalReviewObject
			{
				Source = ReviewSource.Google,

				UserName = (string)query["author_name"] ?? "",
				Rating = (double)(query["rating"] ?? -1),
				Review = (string)query["text"] ?? "",
				Date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((int)(query["time"] ?? 0)).ToLocalTime() // UNIX timestamp based.
			}).ToList();
			#endregion

			return restaurant;
		}
		#endregion

		#region Yelp
		// https://www.yelp.com/developers/documentation/v3/business_search
		// Either require authentication of users using the three-legged OAuth 2.0 flow (requires end-user authorization) or the OAuth 2.0 Client Credentials flow (does not require end-user authorization) as per explained here https://www.yelp.com/developers/documentation/v3/authentication.
		public static async Task<ExternalRestaurantObject> GetRestaurantRatingsFromYelp(string restaurantName, double restaurantLatitude, double restaurantLongitude)
		{

			#region Ensures
			if (string.IsNullOrWhiteSpace(restaurantName)) { throw new ArgumentException("The restaurant name must not be emtpy.", nameof(restaurantName)); }
			if (restaurantLatitude == 0 && restaurantLongitude == 0) { throw new ArgumentException("The restaurant coordinates must not be 0."); }
			#endregion

			await Task.Yield(); // To make the rest of the code asynchronous.

			#region Query HTTP
			var restaurantLatitudeString = restaurantLatitude.ToString(CultureInfo.InvariantCulture);
			var restaurantLongitudeString = restaurantLongitude.ToString(CultureInfo.InvariantCulture);

			// Searches by term around the point; no radius is sent.
			var requestUri = $"{YelpUrl}v3/businesses/search?term={restaurantName}&latitude={restaurantLatitudeString}&longitude={restaurantLongitudeString}";

			HttpResponseMessage response = null;
			try
			{
				// The header is attached per request, and both Yelp requests need it; without a
				// valid token PerformRequest throws with the service's error body.
				response = await PerformRequest(new HttpRequestMessage(HttpMethod.Get, requestUri)
				{
					Headers = { Authorization = new AuthenticationHeaderValue(YelpAccessTokenType, YelpAccessToken) }
				});
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurants list from Yelp services for '{restaurantName}' at lat {restaurantLatitude} lon {restaurantLongitude}.", ex);
			}

			// Only the businesses array is kept from the search response.
			var data = JObject.Parse(await response.Content.ReadAsStringAsync())["businesses"];

			var restaurantsList = data?.Select(query => new ExternalRestaurantObject
			{
				RatingSource = ReviewSource.Yelp,

				Id = (string)query["id"] ?? "",
				Url = (string)query["url"] ?? "",
				Name = (string)query["name"] ?? "",
				Rating = (double)(query["rating"] ?? -1),
				RatingCount = (int)(query["review_count"] ?? -1), // Means "Reviews"

				Latitude = (double)(query["coordinates"]?["latitude"] ?? 0),
				Longitude = (double)(query["coordinates"]?["longitude"] ?? 0)
			}).ToList();

			var restaurantsCoordinates = new GeoCoordinates { Latitude = restaurantLatitude, Longitude = restaurantLongitude };
			foreach (var restaurantItem in restaurantsList)
			{
				restaurantItem.Distance = GeoCoordinates.CalculateDistance(restaurantsCoordinates, new GeoCoordinates { Latitude = restaurantItem.Latitude, Longitude = restaurantItem.Longitude });
			}
			#endregion

			var restaurant = GetMatchedByNameOrClosestRestaurant(restaurantsList, restaurantName);
			if (restaurant == null) { return null; }

			#region Query HTTP II

			// Fetches reviews for the picked business by its Id, with the same Authorization
			// header.
			requestUri = $"{YelpUrl}v3/businesses/{restaurant.Id}/reviews";

			try
			{
				response = await PerformRequest(new HttpRequestMessage(HttpMethod.Get, requestUri)
				{
					Headers = { Authorization = new AuthenticationHeaderValue(YelpAccessTokenType, YelpAccessToken) }
				});
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurant info from Yelp services for '{restaurant.Name}' ({restaurant.Id}) at lat {restaurant.Latitude} lon {restaurant.Longitude}.", ex);
			}

			var reviewsData = JObject.Parse(await response.Content.ReadAsStringAsync());

			restaurant.Reviews = reviewsData["reviews"]?.Select(query => new ExternalReviewObject
			{
				Source = ReviewSource.Yelp,

				UserName = (string)query["user"]?["name"] ?? "",
				UserPhoto = (string)query["user"]?["image_url"] ?? "",
				Rating = (double)(query["rating"] ?? -1),
				Review = (string)query["text"] ?? "",
				Date = DateTime.ParseExact((string)query["time_created"] ?? "1970-01-01 00:00:00", "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
			}).ToList();
			#endregion

			return restaurant;
		}
		#endregion

		#region Zomato
		// https://developers.zomato.com/documentation
		// Limit: Will require to contact Zomato in order to get more than 1,000 calls per day per restaurant per API key.
		public static async Task<ExternalRestaurantObject> GetRestaurantRatingsFromZomato(string restaurantName, double restaurantLatitude, double restaurantLongitude)
		{

			#region Ensures
			if (string.IsNullOrWhiteSpace(restaurantName)) { throw new ArgumentException("The restaurant name must not be emtpy.", nameof(restaurantName)); }
			if (restaurantLatitude == 0 && restaurantLongitude == 0) { throw new ArgumentException("The restaurant coordinates must not be 0."); }
			#endregion

			await Task.Yield(); // To make the rest of the code asynchronous.

			#region Query HTTP
			var restaurantLatitudeString = restaurantLatitude.ToString(CultureInfo.InvariantCulture);
			var restaurantLongitudeString = restaurantLongitude.ToString(CultureInfo.InvariantCulture);

			// Searches by name near the point; the API key is sent as a header rather than in the
			// query.
			var requestUri = $"{ZomatoUrl}api/v2.1/search?q={restaurantName}&lat={restaurantLatitudeString}&lon={restaurantLongitudeString}";

			HttpResponseMessage response = null;
			try
			{
				var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
				// The user_key header must be present on both Zomato requests.
				request.Headers.Add("user_key", ZomatoUserKey);
				response = await PerformRequest(request);
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurants list from Zomato services for '{restaurantName}' at lat {restaurantLatitude} lon {restaurantLongitude}.", ex);
			}

			// Only the restaurants array is kept from the search response.
			var data = JObject.Parse(await response.Content.ReadAsStringAsync())["restaurants"];

			// Each search item nests its fields under "restaurant", and the rating, colour and
			// vote count sit under its user_rating.
			var restaurantsList = data.Select(query => new ExternalRestaurantObject
			{
				RatingSource = ReviewSource.Zomato,

				Id = (string)query["restaurant"]?["id"] ?? "", // Means "R_ID"
				Url = (string)query["restaurant"]?["url"] ?? "",
				Name = (string)query["restaurant"]?["name"] ?? "",
				Rating = (double)(query["restaurant"]?["user_rating"]?["aggregate_rating"] ?? -1),
				RatingColor = (string)query["restaurant"]?["user_rating"]?["rating_color"] ?? "",
				RatingCount = (int)(query["restaurant"]?["user_rating"]?["votes"] ?? -1), // Means "Reviews"

				Latitude = (double)(query["restaurant"]?["location"]?["latitude"] ?? 0),
				Longitude = (double)(query["restaurant"]?["location"]?["longitude"] ?? 0)
			}).ToList();

			var restaurantsCoordinates = new GeoCoordinates { Latitude = restaurantLatitude, Longitude = restaurantLongitude };
			foreach (var restaurantItem in restaurantsList)
			{
				restaurantItem.Distance = GeoCoordinates.CalculateDistance(restaurantsCoordinates, new GeoCoordinates { Latitude = restaurantItem.Latitude, Longitude = restaurantItem.Longitude });
			}
			#endregion

			var restaurant = GetMatchedByNameOrClosestRestaurant(restaurantsList, restaurantName);
			if (restaurant == null) { return null; }

			#region Query HTTP II

			// Fetches reviews for the picked restaurant by its Id, passed as res_id.
			requestUri = $"{ZomatoUrl}api/v2.1/reviews?res_id={restaurant.Id}";

			try
			{
				var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
				request.Headers.Add("user_key", ZomatoUserKey);
				response = await PerformRequest(request);
			}
			catch (Exception ex)
			{
				throw new Exception($"Unable to get the restaurant info from Zomato services for '{restaurant.Name}' ({restaurant.Id}) at lat {restaurant.Latitude} lon {restaurant.Longitude}.", ex);
			}

			var reviewsData = JObject.Parse(await response.Content.ReadAsStringAsync());

			// Each entry in user_reviews nests its fields under "review"; the timestamp is seconds
			// after the epoch in UTC, converted to local time.
			restaurant.Reviews = reviewsData["user_reviews"]?.Select(query => new ExternalReviewObject
			{
				Source = ReviewSource.Zomato,

				UserName = (string)query["review"]?["user"]?["name"] ?? "",
				UserPhoto = (string)query["review"]?["user"]?["profile_image"] ?? "",
				Rating = (double)(query["review"]?["rating"] ?? -1),
				Review = (string)query["review"]?["review_text"] ?? "",
				Date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((int)(query["review"]?["timestamp"] ?? 0)).ToLocalTime() // UNIX timestamp based.
			}).ToList();
			#endregion

			// Returns the picked restaurant with its reviews attached.
			return restaurant;
		}
		#endregion

		#endregion
	}
}
