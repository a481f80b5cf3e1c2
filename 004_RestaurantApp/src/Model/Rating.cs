using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace RestaurantApp.Model
{
    /// <summary>
    /// A rating given to a product, store or user; ratingType says which kind id names.
    /// </summary>
    public class Rating
    {
        public long RatingID { get; set; }
        public int RatingType { get; set; }
        /// <summary>
        /// The rated item's id.
        /// </summary>
        public long ID { get; set; }
        public long ClientID { get; set; }
        /// <summary>
        /// The rate given, or the mean of the criteria's rates.
        /// </summary>
        public decimal Value { get; set; }
        public List<Rate> Rates { get; set; }
        public string Title { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }

        public static bool Rate(Manager manager, string comment, int ratingType, long id, string title, int rate)
        {
            return Send(manager, new JObject { { "Rate", rate } }, comment, ratingType, id, title);
        }

        /// <summary>
        /// Rates several criteria at once.
        /// </summary>
        public static bool Rate(Manager manager, List<Rate> rates, string comment, int ratingType, long id, string title)
        {
            return Send(manager, new JObject { { "Rates", JArray.FromObject(rates ?? new List<Rate>()) } }, comment, ratingType, id, title);
        }

        private static bool Send(Manager manager, JObject body, string comment, int ratingType, long id, string title)
        {
            body.Add("RatingType", ratingType);
            body.Add("ID", id);
            body.Add("Title", title ?? "");
            body.Add("Comment", comment ?? "");
            try
            {
                var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                manager.http.postRestResponse("api/rating/rate", content, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Unrate(Manager manager, int ratingType, long id)
        {
            try
            {
                manager.http.postRestResponse(string.Format("api/rating/unrate?ratingType={0}&id={1}", ratingType, id), null, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The ratings of one item (ratingType 3: the ratings a user gave); empty on failure.
        /// </summary>
        public static List<Rating> GetRatings(Manager manager, int ratingType, long id)
        {
            try
            {
                return Utils.Deserialize<List<Rating>>(manager.http.getRestResponse(string.Format("api/rating/get?ratingType={0}&id={1}", ratingType, id))) ?? new List<Rating>();
            }
            catch (Exception)
            {
                return new List<Rating>();
            }
        }

        /// <summary>
        /// The summary of an item's ratings; null on failure.
        /// </summary>
        public static RatingOverall GetRatingsOverall(Manager manager, int ratingType, long id)
        {
            try
            {
                return Utils.Deserialize<RatingOverall>(manager.http.getRestResponse(string.Format("api/rating/overall?ratingType={0}&id={1}", ratingType, id)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The rating of one criterion.
    /// </summary>
    public class Rate
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    public class RatingOverall
    {
        public decimal? AverageRating { get; set; }
        public int TotalVotes { get; set; }
    }
}
