/*
 * Wraps HTTP calls to the Maps place autocomplete, place details, geocoding and geolocation
 * services, and declares the JSON shapes they return. Each public method builds a URL from the
 * static base strings, fetches it through fnDownloadString or fnPost, and passes the text to
 * Utils.Deserialize to get one of the model classes declared above GooglePlaces. The base hosts
 * come from environment variables when set, and otherwise from the public hosts. They are fixed
 * the first time the class is used. A failed request yields a null string, and GetCoordinates and
 * GetBounds then return null when no parsed result with matches comes back.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
//Precisa NuGet Microsoft.Net.Http

namespace RestaurantApp.GoogleMapPlaceAPI
{
	#region GoogleMap Address Class
	public class AddressComponent
	{
		public string long_name {get;set;}
		public string short_name {get;set;}
		public List<string> types {get;set;}
	}

	public class Northeast
	{
		public double lat {get;set;}
		public double lng {get;set;}
	}

	public class Southwest
	{
		public double lat {get;set;}
		public double lng {get;set;}
	}

	public class Bounds
	{
		public Northeast northeast {get;set;}
		public Southwest southwest {get;set;}
	}

	public class Location
	{
		public double lat {get;set;}
		public double lng {get;set;}

		/// <summary>
		/// Inclusive box test against a viewport's corners: with southwest (10, 20) and northeast
		/// (12, 25), a point at lat 12, lng 20 lies on the edge and counts as within. It needs both
		/// corners set, since each is dereferenced.
		/// </summary>
		public bool isWithin(Viewport bounds)
		{
			//within lat of south-west and north-east
			//within lng of south-west and north-east
			return (lat >= bounds.southwest.lat) && (lat <= bounds.northeast.lat) && (lng >= bounds.southwest.lng) && (lng <= bounds.northeast.lng);
		}
	}

	public class Viewport
	{
		public Northeast northeast {get;set;}
		public Southwest southwest {get;set;}
	}

	public class Geometry
	{
		public Bounds bounds {get;set;}
		public Location location {get;set;}
		public string location_type {get;set;}
		public Viewport viewport {get;set;}
	}

	public class Result
	{
		public List<AddressComponent> address_components {get;set;}
		public string formatted_address {get;set;}
		public Geometry geometry {get;set;}
		public string place_id {get;set;}
		public List<string> types {get;set;}
	}

	public class GeoCodeJSONClass
	{
		public List<Result> results {get;set;}
		public string status {get;set;}
	}
	#endregion

	#region GoogleMap Geolocation Class

	public class GoogleLocation
	{
		public Location location {get;set;}
		public double accuracy {get;set;}
	}
	#endregion

	#region GoogleMap Autocomplete Address Class

	public class Prediction
	{
		public string description { get; set; }
		public string id { get; set; }
		public List<MatchedSubstring> matched_substrings { get; set; }
		public string place_id { get; set; }
		public string reference { get; set; }
		public List<Term> terms { get; set; }
		public List<string> types { get; set; }
		/// <summary>
		/// The checks run in order, so the first match wins. Types [establishment, geocode] give
		/// 20, [locality, geocode] give 10 before geocode is tried, plain [geocode] gives 15, and
		/// anything else gives 10. A null types list throws on the first Contains.
		/// </summary>
		public int zoomLevel {
			get{
				if(types.Contains("establishment"))
					return 20;

				if(types.Contains("locality") || types.Contains("administrative_area_level_1"))
					return 10;

				if(types.Contains("geocode"))
					return 15;

				return 10;
			}
		}
	}

	public class GoogleMapPlaceClass
	{
		public List<Prediction> predictions { get; set; }
		public string status { get; set; }
	}

	public class MatchedSubstring
	{
		public int length { get; set; }
		public int offset { get; set; }
	}

	public class Term
	{
		public int offset { get; set; }
		public string value { get; set; }
	}
	#endregion
	#region GooglePlaceDetails Class
	public class PlaceDetailsGeometry
	{
		public Location location { get; set; }
		public Viewport viewport { get; set; }
	}

	public class PlusCode
	{
		public string global_code { get; set; }
		public string compound_code { get; set; }
	}

	public class DayTimePair
	{
		public int day { get; set; }
		public int time { get; set; }
	}

	public class Period
	{
		public DayTimePair open { get; set; }
		public DayTimePair close { get; set; }
	}

	public class OpeningHours
	{
		public bool open_now { get; set; }
		public List<Period> periods { get; set; }
		public List<string> weekday_text { get; set; }
	}

	public class AltID
	{
		public string place_id { get; set; }
		public string scope { get; set; }
	}

	public class Review
	{
		public string author_name { get; set; }
		public string author_url { get; set; }
		public string language { get; set; }
		public float rating { get; set; }
		public string relative_time_description { get; set; }
		public string text { get; set; }
		public long time { get; set; }
	}

	public class Photo
	{
		public string photo_reference { get; set; }
		public int height { get; set; }
		public int width { get; set; }
		public List<string> html_attributions { get; set; }
	}

	public class PlaceDetailsResult
	{
		public List<AddressComponent> address_components { get; set; }
		public string formatted_address { get; set; }
		public string formatted_phone_number { get; set; }
		public string adr_address { get; set; }
		public PlaceDetailsGeometry geometry { get; set; }
		public PlusCode plus_code { get; set; }
		public string icon { get; set; }
		public string id { get; set; }
		public string international_phone_number { get; set; }
		public string name { get; set; }
		public OpeningHours opening_hours { get; set; }
		public bool permanently_closed { get; set; }
		public List<Photo> photos { get; set; }
		public string place_id { get; set; }
		public string scope { get; set; }
		public List<AltID> alt_ids { get; set; }
		public int price_level { get; set; }
		public float rating { get; set; }
		public string reference { get; set; }
		public List<Review> reviews { get; set; }
		public List<string> types { get; set; }
		public string url { get; set; }
		public int utc_offset { get; set; }
		public string vicinity { get; set; }
		public string website { get; set; }
	}

	public class GoogleMapPlaceDetails
	{
		public PlaceDetailsResult result { get; set; }
		public List<string> html_attributions { get; set; }
		public string status { get; set; }
	}

	#endregion
	#region FrmGooglePlaces
	public class GooglePlaces
	{
		/// <summary>
		/// Read once, at type initialization, so changing the environment variable later has no
		/// effect. The defaults end with a slash because the paths below are appended directly.
		/// </summary>
		static readonly string strGoogleMapsUrl = Environment.GetEnvironmentVariable("GALVAFEN_GOOGLE_MAPS_URL") ?? "https://maps.googleapis.com/";
		static readonly string strGoogleApisUrl = Environment.GetEnvironmentVariable("GALVAFEN_GOOGLE_APIS_URL") ?? "https://www.googleapis.com/";
		/// <summary>
		/// Callers append the escaped input right after "input=", then add the key and any optional
		/// filters with "&amp;".
		/// </summary>
		static readonly string strAutoCompleteGoogleApi = strGoogleMapsUrl + "maps/api/place/autocomplete/json?&language=pt&input=";
		static readonly string strPlaceDetailsGoogleApi = strGoogleMapsUrl + "maps/api/place/details/json?&language=pt&placeid=";
		const string strGoogleApiKey = @"YOUR_GOOGLE_API_KEY";
		/// <summary>
		/// The geocoding and geolocation URLs already carry the key, so later parameters are added
		/// with "&amp;".
		/// </summary>
		static readonly string strGeoCodingUrl = strGoogleMapsUrl + "maps/api/geocode/json?key=" + strGoogleApiKey;
		static readonly string strLocateUrl = strGoogleApisUrl + "geolocation/v1/geolocate?key=" + strGoogleApiKey;

		#region locationfuncs
		/// <summary>
		/// Posts an empty body to the geolocation endpoint. A failed request leaves the string
		/// null, and the location is then null.
		/// </summary>
		public async Task<Location> getLocal()
		{
			string sLocation = await fnPost(strLocateUrl);
            return Utils.Deserialize<GoogleLocation>(sLocation)?.location;
		}
		#endregion

		#region PLacesFuncs
		/// <summary>
		/// Only the input text is escaped. When country is given, it is appended as is: "pt" adds
		/// "&amp;components=country:pt" to restrict the predictions.
		/// </summary>
		public async Task<GoogleMapPlaceClass> SearchLocations(string location, string country = null)
		{
			string sResult = null;
			if (country == null )
				sResult = await fnDownloadString(strAutoCompleteGoogleApi + Uri.EscapeDataString(location) + "&key=" + strGoogleApiKey);
			else
				sResult = await fnDownloadString(strAutoCompleteGoogleApi + Uri.EscapeDataString(location) + "&key=" + strGoogleApiKey + "&components=country:" + country);
			return Utils.Deserialize<GoogleMapPlaceClass>(sResult);
		}
		#endregion

		#region Place Details
		/// <summary>
		/// Neither placeID nor fields is escaped, so both must already be URL-safe. When fields is
		/// given, it is sent as the fields parameter before the key.
		/// </summary>
		public static async Task<GoogleMapPlaceDetails> GetPlaceDetails(string placeID, string fields = null)
		{
			string sResult = null;
			if (fields == null ) 
				sResult = await fnDownloadString(strPlaceDetailsGoogleApi + placeID + "&key=" + strGoogleApiKey);
			else
				sResult = await fnDownloadString(strPlaceDetailsGoogleApi + placeID + "&fields="+fields+"&key=" + strGoogleApiKey);
			return Utils.Deserialize<GoogleMapPlaceDetails>(sResult);
		}
		#endregion


		#region Get Co-ordinates
		/// <summary>
		/// Takes the first geocode match only. The result is null when the response is null or
		/// holds no results.
		/// </summary>
		public static async Task<Location> GetCoordinates(string place)
		{
			var geoCode = await GetGeoCode(place);
			if (geoCode != null && geoCode.results.Count > 0)
				return geoCode.results[0].geometry.location;
			else
				return null;
		}

		/// <summary>
		/// Synchronous counterpart of GetCoordinates that waits on GetGeoCode through .Result and
		/// returns the first match's viewport, the shape Location.isWithin tests against.
		/// </summary>
		public static Viewport GetBounds(string place)
		{
			var geoCode = GetGeoCode(place).Result;
			if (geoCode != null && geoCode.results.Count > 0)
				return geoCode.results[0].geometry.viewport;
			else
				return null;
		}
		#endregion

		#region Get GeoCode
		/// <summary>
		/// Forward geocoding: the free-text address is escaped and appended to the keyed geocoding
		/// URL.
		/// </summary>
		private static async Task<GeoCodeJSONClass> GetGeoCode(string place)
		{
			StringBuilder sbGedoCoding = new StringBuilder();
			sbGedoCoding.Append(strGeoCodingUrl);
			sbGedoCoding.Append("&address=").Append(Uri.EscapeDataString(place));
			string sResult = await fnDownloadString(sbGedoCoding.ToString());
			return Utils.Deserialize<GeoCodeJSONClass>(sResult);
		}
        #endregion

        #region Get GeoCode
        /// <summary>
        /// Reverse geocoding. Commas become dots, so coordinates written with a comma decimal
        /// separator, such as "38,72" and "-9,14", produce latlng=38.72,-9.14.
        /// </summary>
        public static async Task<GeoCodeJSONClass> GetGeoCode(string latitude, string longitude)
        {
            latitude = latitude.Replace(",", ".");
            longitude = longitude.Replace(",", ".");
            string sResult = await fnDownloadString(strGeoCodingUrl + "&latlng=" + latitude + "," + longitude + "&language=pt");
            return Utils.Deserialize<GeoCodeJSONClass>(sResult);
        }

		#endregion

		#region GooglePlace Networking Functions
		/// <summary>
		/// Creates a new HttpClient per call and disposes it in finally. Any exception, including
		/// an unreachable host or a malformed URI, ends in the empty catch, and the method returns
		/// null. The status code is not checked, so an error response still returns its body text.
		/// </summary>
		static async Task<string> fnDownloadString(string strUri)
		{
			var webclient = new System.Net.Http.HttpClient();
			try
			{
				return await webclient.GetAsync(new Uri(strUri)).Result.Content.ReadAsStringAsync();
			}			
			catch (Exception ex)
			{
			}
			finally
			{   
				webclient.Dispose();
				webclient = null;
			}
			return null;
		}

		/// <summary>
		/// Same pattern as fnDownloadString, but it POSTs with no content. getLocal uses it for the
		/// geolocation endpoint.
		/// </summary>
		static async Task<string> fnPost(string strUri)
		{
			var webclient = new System.Net.Http.HttpClient();
			try
			{
				return await webclient.PostAsync(new Uri(strUri), null).Result.Content.ReadAsStringAsync();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				webclient.Dispose();
				webclient = null;
			}
			return null;
		}

        
		#endregion
	}
	#endregion
}
