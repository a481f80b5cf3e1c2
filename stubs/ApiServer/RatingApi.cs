// Stands in for the restaurant platform's API server: ratings (api/rating/…). A signed-in client
// rates an item or takes its rating back; anyone reads an item's ratings and their overall.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class RatingApi
    {
        /// <summary>The ratingType that reads the ratings a client gave (id = the client).</summary>
        const int ByClient = 3;

        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var rating = app.MapGroup("api/rating");
            var signedIn = SignedIn(app.MapGroup("api/rating"));

            // Body: {Rate or Rates: [{Name, Value}], RatingType, ID, Title, Comment}.
            signedIn.MapPost("rate", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                var rates = body["Rates"]?.ToObject<List<CriterionRate>>();
                var rate = body["Rate"]?.ToObject<decimal?>() ?? (rates?.Count > 0 ? (decimal?)rates.Average(r => r.Value) : null);
                if (rate == null || body["RatingType"] == null || body["ID"] == null)
                    return Error(StatusCodes.Status400BadRequest, "RatingType, ID and Rate or Rates are required");
                var given = new ClientRating
                {
                    RatingID = State.Ratings.Select(r => r.RatingID).DefaultIfEmpty(0).Max() + 1,
                    RatingType = (int)body["RatingType"],
                    ID = (long)body["ID"],
                    ClientID = ClientOf(c).ClientID,
                    Value = Math.Round(rate.Value, 2),
                    Rates = rates,
                    Title = (string)body["Title"],
                    Comment = (string)body["Comment"],
                    Date = DateTime.Now,
                };
                State.Ratings.RemoveAll(r => Same(r, given.RatingType, given.ID, given.ClientID));
                State.Ratings.Add(given);
                return Json(given);
            });
            signedIn.MapPost("unrate", (HttpContext c) =>
            {
                var (type, id) = Item(c);
                return State.Ratings.RemoveAll(r => Same(r, type, id, ClientOf(c).ClientID)) == 0
                    ? Error(StatusCodes.Status404NotFound, "No rating of this item to take back")
                    : Json(true);
            });
            rating.MapGet("get", (HttpContext c) => Json(Of(c).OrderByDescending(r => r.Date)));
            rating.MapGet("overall", (HttpContext c) =>
            {
                var given = Of(c).ToList();
                return Json(new
                {
                    AverageRating = given.Count == 0 ? (decimal?)null : Math.Round(given.Average(r => r.Value), 2),
                    TotalVotes = given.Count,
                });
            });
        }

        static (int, long) Item(HttpContext c)
        {
            int.TryParse(Query(c, "ratingType"), out var type);
            long.TryParse(Query(c, "id"), out var id);
            return (type, id);
        }

        /// <summary>The item's ratings, or with ratingType 3 the ratings the client id gave.</summary>
        static IEnumerable<ClientRating> Of(HttpContext c)
        {
            var (type, id) = Item(c);
            return type == ByClient ? State.Ratings.Where(r => r.ClientID == id) : State.Ratings.Where(r => r.RatingType == type && r.ID == id);
        }

        static bool Same(ClientRating r, int type, long id, long clientId)
        {
            return r.RatingType == type && r.ID == id && r.ClientID == clientId;
        }
    }
}
