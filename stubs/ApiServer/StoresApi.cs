// Stands in for the restaurant platform's API server (api/…): the app setup (application, its
// sections and configuration values, brands, company, staging messages) and the stores beyond the
// app's own calls: searches by name, place, position and delivery postal code, shoppings, agents,
// people inside and the store's clients.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class StoresApi
    {
        static readonly string[] PlaceFields = { "City", "ZipCodeCity", "Street", "ZipCode" };
        static readonly string[] ClientFields = { "Name", "EmailAddress", "PhoneNumber", "TaxID" };

        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api");

            api.MapGet("query/GetApplication", () => Json(State.Application));
            api.MapGet("query/GetCompany", () => Json(State.Company));
            api.MapGet("query/GetSections", (HttpContext c) =>
                Json(State.ApplicationSections.Where(s => CatalogueApi.InLanguage(s, State.Language(LanguageID(c))))));
            api.MapGet("query/GetConfigurationValues", () => Json(State.ConfigurationValues));
            api.MapGet("query/GetBrands", () => Json(State.Brands));
            api.MapGet("query/GetStagingConfigNotification", () => Json(State.StagingNotifications));

            api.MapGet("query/GetNewStores", (HttpContext c) => Json(StoreResult(Near(c), State.Language(LanguageID(c)))));
            api.MapGet("query/GetStoresWithShadow", (HttpContext c) =>
                Json(StoreResult(Near(c).Where(s => (bool?)s.Row["Shadows"] == true), State.Language(LanguageID(c)))));
            api.MapGet("query/GetStoresShopping", (HttpContext c) =>
                Json(StoreResult(Published().Where(s => ((long?)s.Row["ShoppingId"])?.ToString() == Query(c, "shoppingId")), State.Language(LanguageID(c)))));
            // The published delivery stores of the region that deliver to the postal code.
            api.MapGet("query/SearchDelivery", (HttpContext c) =>
            {
                var code = Query(c, "postalCode") ?? "";
                var region = Query(c, "region");
                var stores = Published().Where(s => (bool?)s.Row["Delivery"] == true
                    && (region == null || string.Equals((string)s.Row["CountryIso"], region, StringComparison.OrdinalIgnoreCase))
                    && State.DeliveryPostalCodes.Any(p => (long)p["StoreID"] == s.StoreID && code.StartsWith((string)p["Code"], StringComparison.OrdinalIgnoreCase)));
                return Json(StoreResult(stores, State.Language(LanguageID(c))));
            });
            api.MapGet("query/SearchStores", (HttpContext c) =>
            {
                var name = Query(c, "filterName");
                var takeAway = bool.TryParse(Query(c, "isTakeAway"), out var t) && t;
                var stores = Reached(c).Where(s => Has((string)s.Row["Name"], name) && (!takeAway || (bool?)s.Row["TakeAway"] == true));
                return Json(StoreResult(Top(c, stores), State.Language(LanguageID(c))));
            });
            // Products named like filterName in the stores reached, and those stores named so or selling them.
            api.MapGet("query/SearchProductsAndStores", (HttpContext c) =>
            {
                var language = State.Language(LanguageID(c));
                var name = Query(c, "filterName");
                var reached = Reached(c);
                var products = CatalogueApi.Sold(reached).Where(p => Has(CatalogueApi.Name(p, language), name)).ToList();
                var stores = reached.Where(s => Has((string)s.Row["Name"], name) || products.Any(p => (long)p["StoreID"] == s.StoreID));
                return Json(new { Stores = StoreResult(Top(c, stores), language), Products = CatalogueApi.Products(products, language) });
            });
            api.MapGet("query/GetStoreAgent", (HttpContext c) => CatalogueApi.InStore(c, store =>
            {
                var agent = State.StoreAgents.FirstOrDefault(a => (long)a["StoreID"] == store.StoreID);
                return agent == null ? Error(StatusCodes.Status404NotFound, "The store has no agent") : Json(Without(agent, "StoreID"));
            }));
            api.MapGet("store/GetStoreCurrentPeople", (HttpContext c) => CatalogueApi.InStore(c, store =>
                Json(State.StorePeople.TryGetValue(store.StoreID, out var people) ? people : (int?)null)));

            // The store's clients whose name, e-mail, phone or tax number holds searchValue.
            api.MapGet("client/search", (HttpContext c) => CatalogueApi.InStore(c, store =>
            {
                var value = Query(c, "searchValue");
                return Json(State.StoreClients
                    .Where(x => (long)x["StoreID"] == store.StoreID && (value == null || ClientFields.Any(f => Has((string)x[f], value))))
                    .Select(x => Without(x, "StoreID")));
            }));
            // A client of the store; an e-mail already registered to the store is refused.
            api.MapPost("client/createForStore", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                var store = State.Stores.FirstOrDefault(s => s.StoreID == (long?)body["storeId"]);
                if (store == null)
                    return Error(StatusCodes.Status404NotFound, "No such store");
                var email = (string)body["email"];
                if (!string.IsNullOrEmpty(email) && State.StoreClients.Any(x => (long)x["StoreID"] == store.StoreID && string.Equals((string)x["EmailAddress"], email, StringComparison.OrdinalIgnoreCase)))
                    return Error(StatusCodes.Status409Conflict, "The e-mail is already registered to this store");
                var created = new JObject
                {
                    ["StoreID"] = store.StoreID,
                    ["ClientID"] = State.StoreClients.Select(x => (int)x["ClientID"]).DefaultIfEmpty(0).Max() + 1,
                    ["Published"] = true,
                    ["Name"] = body["name"],
                    ["EmailAddress"] = email,
                    ["PhoneNumber"] = body["phoneNumber"],
                    ["TaxID"] = body["taxNumber"],
                    ["Street"] = body["address"],
                    ["ZipCode"] = body["postalCode"],
                    ["City"] = body["city"],
                };
                State.StoreClients.Add(created);
                return Json(Without(created, "StoreID"));
            });
        }

        /// <summary>The published stores, nearest first when the request gives the device's position.</summary>
        internal static List<Store> Near(HttpContext c)
        {
            var stores = Published();
            if (Position(c, out var lat, out var lon))
                stores = stores.OrderBy(s => Distance(s, lat, lon)).ToList();
            return stores;
        }

        /// <summary>The shoppings that hold a published store.</summary>
        internal static IEnumerable<JObject> Shoppings()
        {
            return State.Shoppings.Where(x => Published().Any(s => (long?)s.Row["ShoppingId"] == (long)x["ShoppingId"]));
        }

        static bool Position(HttpContext c, out double lat, out double lon)
        {
            lon = 0;
            return double.TryParse(Query(c, "curretnLat"), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse(Query(c, "curretnLon"), NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
        }

        /// <summary>
        /// The stores a search reaches: within radius km of the position (when given), nearest
        /// first, in the place filterLocation names (city, street or postal code).
        /// </summary>
        static List<Store> Reached(HttpContext c)
        {
            var radius = double.TryParse(Query(c, "radius"), NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : 50;
            var place = Query(c, "filterLocation");
            var located = Position(c, out var lat, out var lon);
            // A degree of latitude is about 111 km.
            return Near(c).Where(s => (!located || Math.Sqrt(Distance(s, lat, lon)) * 111.2 <= radius)
                && (place == null || PlaceFields.Any(f => Has((string)s.Row[f], place)))).ToList();
        }

        static IEnumerable<Store> Top(HttpContext c, IEnumerable<Store> stores)
        {
            return int.TryParse(Query(c, "top"), out var top) ? stores.Take(top) : stores;
        }

        /// <summary>True when part is empty or text holds it, whatever the case.</summary>
        internal static bool Has(string text, string part)
        {
            return string.IsNullOrEmpty(part) || (text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal static JObject Without(JObject row, params string[] names)
        {
            var copy = (JObject)row.DeepClone();
            foreach (var name in names)
                copy.Remove(name);
            return copy;
        }
    }
}
