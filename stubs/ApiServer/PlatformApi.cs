// Stands in for the restaurant platform's API server (api/…): languages, stores, store content, the
// app's clients and their tokens, favourite stores, inbox messages and device registration, at the
// paths the client library's Manager and model loaders use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;

namespace ApiServer
{
    static class PlatformApi
    {
        static readonly string[] StoreFields = { "StoreID", "EntityID", "BrandID", "ShoppingId", "Reservations", "Payments", "Orders", "Delivery", "OrderRestaurant", "TakeAway", "AverageRating", "TotalVotes", "DigitalMenu", "Shadows", "PrivateShadows", "RequestWithQRCode", "HasMenu", "CultureInfo", "Published", "Position", "QueueManagement", "WebSiteOrders", "LoyaltySystem", "DeliveryProductID" };
        static readonly string[] EntityFields = { "EntityID", "EntityTypeID", "Image", "Name", "Url" };
        static readonly string[] AddressFields = { "AddressID", "EntityID", "Street", "City", "ZipCode", "ZipCodeCity", "Latitude", "Longitude", "CountryID", "CountryIso" };

        static State State => ApiHost.State;

        internal static Client ClientOf(HttpContext context) => (Client)context.Items[nameof(Client)];

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api");
            // The signed-in client's calls carry its platform token as a bearer token.
            var client = SignedIn(api.MapGroup("client"));

            api.MapGet("query/GetLanguages", () => Json(State.Languages));
            api.MapGet("query/GetInit", (HttpContext c) =>
            {
                var language = State.Language(LanguageID(c), Query(c, "languageLocate"));
                // With the device's position the stores come nearest first.
                var stores = StoresApi.Near(c);
                return Json(new
                {
                    NewStores = StoreResult(stores, language),
                    StoresWithShadow = StoreResult(stores.Where(s => (bool?)s.Row["Shadows"] == true), language),
                    Shoppings = StoresApi.Shoppings(),
                    SuggestedProducts = CatalogueApi.Suggested(language),
                    State.Languages,
                });
            });
            api.MapGet("query/GetAllStores", (HttpContext c) => Json(StoreResult(Published(), State.Language(LanguageID(c)))));
            api.MapGet("query/GetStore", (HttpContext c) =>
            {
                var qrCode = Query(c, "qrCode");
                var store = qrCode != null
                    ? State.Stores.FirstOrDefault(s => s.QRCode == qrCode)
                    : State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(c, "storeID"));
                return store == null ? Error(StatusCodes.Status404NotFound, "No such store") : Json(StoreObject(store, State.Language(LanguageID(c))));
            });
            // Content pages of a group (0 = every group): the stores' pages with getCMSStores, else the app's own.
            api.MapGet("cms/get", (HttpContext c) =>
            {
                var language = State.Language(LanguageID(c));
                long.TryParse(Query(c, "CmsGroup"), out var group);
                var ofStores = string.Equals(Query(c, "getCMSStores"), "true", StringComparison.OrdinalIgnoreCase);
                return Json(State.StoreContent
                    .Where(x => x.LanguageID == language.LanguageID && (group == 0 || x.CmsGroupID == group) && (x.StoreID != null) == ofStores)
                    .Select(x => new { x.CmsID, x.StoreID, x.Title, x.Content }));
            });

            // The client linked to the card whose loyalty token is given.
            api.MapGet("client/loginFromLoyalty", (HttpContext c) =>
            {
                var card = State.CardByToken(Query(c, "token"));
                var cardId = Query(c, "externalCardID");
                if (card == null || (cardId != null && cardId != card.COD_CARTAO))
                    return Error(StatusCodes.Status401Unauthorized, "Unknown loyalty token");
                var found = State.Clients.FirstOrDefault(x => x.ExternalCardID == card.COD_CARTAO);
                return found == null ? Error(StatusCodes.Status404NotFound, "No client is linked to this card") : Json(Login(found));
            });
            api.MapPost("client/RegisterClient", async Task<IResult> (HttpContext c) =>
            {
                // The JSON body (UserLoginRegister) or the form of the older overload.
                var body = c.Request.HasFormContentType
                    ? new JObject((await c.Request.ReadFormAsync()).Select(f => new JProperty(f.Key, f.Value.ToString())))
                    : await Body(c.Request);
                var fields = new Dictionary<string, JToken>(body.Properties().ToDictionary(p => p.Name, p => p.Value), StringComparer.OrdinalIgnoreCase);
                string Field(string name) => fields.TryGetValue(name, out var value) && value.Type != JTokenType.Null ? value.ToString() : null;

                var username = Field("Username");
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(Field("Password")))
                    return Error(StatusCodes.Status400BadRequest, "Username and Password are required");
                if (State.Clients.Any(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase)))
                    return Error(StatusCodes.Status409Conflict, "The username is taken");
                // A card is linked through its loyalty token, which proves the card is the caller's.
                Card card = null;
                if (Field("LoyaltyCardToken") != null)
                {
                    card = State.CardByToken(Field("LoyaltyCardToken"));
                    if (card == null)
                        return Error(StatusCodes.Status401Unauthorized, "Unknown loyalty card token");
                    if (State.Clients.Any(x => x.ExternalCardID == card.COD_CARTAO))
                        return Error(StatusCodes.Status409Conflict, "The card is linked to another client");
                }
                var id = State.Clients.Select(x => x.ClientID).DefaultIfEmpty(0).Max() + 1;
                var created = new Client
                {
                    ClientID = id,
                    UserID = id + 1000,
                    Username = username,
                    Password = Field("Password"),
                    Name = Field("Name"),
                    Email = Field("Email"),
                    PhoneNumber = Field("PhoneNumber"),
                    Sex = Field("Sex"),
                    Birthdate = fields.TryGetValue("Birthdate", out var birthdate) ? birthdate.ToObject<DateTime?>() : null,
                    PreferedLanguageID = State.Languages.First().LanguageID,
                    ExternalCardID = card?.COD_CARTAO,
                };
                State.Clients.Add(created);
                return Json(Login(created));
            });
            api.MapPost("device/register", async Task<IResult> (HttpContext c) =>
            {
                var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
                string Field(string name) => form == null || string.IsNullOrEmpty(form[name]) ? null : form[name].ToString();
                // A device is tied to a client only by that client's own token.
                long? clientId = null;
                if (Field("clientId") != null)
                {
                    clientId = State.ClientByToken(Bearer(c))?.ClientID;
                    if (clientId == null || clientId.ToString() != Field("clientId"))
                        return Error(StatusCodes.Status401Unauthorized, "clientId is not the bearer token's client");
                }
                var registration = new DeviceRegistration
                {
                    PlatformId = int.TryParse(Field("platformId"), out var platform) ? platform : 0,
                    DeviceUID = Field("deviceUID"),
                    FCMToken = Field("FCMToken"),
                    ClientId = clientId,
                    DeviceName = Field("deviceName"),
                    DeviceModel = Field("deviceModel"),
                    Date = DateTime.Now,
                };
                // One entry per device: registering it again replaces the entry.
                if (registration.DeviceUID != null)
                    State.DeviceRegistrations.RemoveAll(d => d.DeviceUID == registration.DeviceUID);
                State.DeviceRegistrations.Add(registration);
                return Json(true);
            });

            client.MapGet("", (HttpContext c) => Json(ClientOf(c)));
            client.MapPut("update", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                var found = ClientOf(c);
                foreach (var property in typeof(Client).GetProperties().Where(p => p.Name is "Name" or "Email" or "PhoneNumber" or "Sex" or "Birthdate" or "Image" or "PreferedLanguageID"))
                    if (body.TryGetValue(property.Name, StringComparison.OrdinalIgnoreCase, out var value))
                        property.SetValue(found, value.Type == JTokenType.Null ? null : value.ToObject(property.PropertyType));
                if (!State.Languages.Any(l => l.LanguageID == found.PreferedLanguageID))
                    found.PreferedLanguageID = State.Languages.First().LanguageID;
                return Json(found);
            });
            // A fresh token for the client; externalCardID is the card the app holds, which must be the client's.
            client.MapGet("token", (HttpContext c) =>
            {
                var cardId = Query(c, "externalCardID");
                if (cardId != null && cardId != ClientOf(c).ExternalCardID)
                    return Error(StatusCodes.Status403Forbidden, "The card is not this client's");
                return Json(Login(ClientOf(c)));
            });
            client.MapGet("GetFavoriteStores", (HttpContext c) =>
                Json(StoreResult(State.Stores.Where(s => ClientOf(c).FavoriteStores.Contains(s.StoreID)), State.Language(LanguageID(c)))));
            client.MapGet("GetInboxMessages", (HttpContext c) =>
            {
                var language = State.Language(LanguageID(c));
                return Json(State.InboxMessages
                    .Where(m => m.LanguageID == language.LanguageID && (m.ClientID == null || m.ClientID == ClientOf(c).ClientID))
                    .OrderByDescending(m => m.Date)
                    .Select(m => new { m.InboxMessageID, m.Title, m.Message, m.Date }));
            });
            client.MapPost("forgetClient", (HttpContext c) =>
            {
                var found = ClientOf(c);
                State.Clients.Remove(found);
                foreach (var token in State.PlatformTokens.Where(t => t.Value == found.ClientID).Select(t => t.Key).ToList())
                    State.PlatformTokens.Remove(token);
                return Json(true);
            });
        }

        /// <summary>The group's calls carry the signed-in client's platform token as a bearer token.</summary>
        internal static RouteGroupBuilder SignedIn(RouteGroupBuilder group)
        {
            group.AddEndpointFilter(async (filter, next) =>
            {
                var found = State.ClientByToken(Bearer(filter.HttpContext));
                if (found == null)
                    return Error(StatusCodes.Status401Unauthorized, "Unknown or missing bearer token");
                filter.HttpContext.Items[nameof(Client)] = found;
                return await next(filter);
            });
            return group;
        }

        internal static string Bearer(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        internal static int? LanguageID(HttpContext context)
        {
            return int.TryParse(Query(context, "languageID"), out var id) ? id : null;
        }

        /// <summary>A new platform token for the client, as the library's UserLogin reads it (exp in Unix seconds).</summary>
        internal static object Login(Client client)
        {
            var token = State.NewToken();
            State.PlatformTokens[token] = client.ClientID;
            return new
            {
                access_token = token,
                token_type = "bearer",
                client_id = client.ClientID,
                user_id = client.UserID,
                exp = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds(),
                external_card_id = client.ExternalCardID,
                preferedLanguageID = client.PreferedLanguageID,
            };
        }

        internal static List<Store> Published()
        {
            return State.Stores.Where(s => (bool?)s.Row["Published"] != false).OrderBy(s => (int?)s.Row["Position"]).ToList();
        }

        internal static double Distance(Store store, double lat, double lon)
        {
            var dLat = (double)store.Row["Latitude"] - lat;
            var dLon = ((double)store.Row["Longitude"] - lon) * Math.Cos(lat * Math.PI / 180);
            return dLat * dLat + dLon * dLon;
        }

        static JObject Pick(JObject row, string[] names)
        {
            return new JObject(names.Where(n => row[n] != null).Select(n => new JProperty(n, row[n])));
        }

        /// <summary>The stores as flat rows with their related rows in flat lists, each naming its store.</summary>
        internal static object StoreResult(IEnumerable<Store> stores, Language language)
        {
            stores = stores.ToList();
            return new
            {
                Stores = stores.Select(s =>
                {
                    var row = (JObject)s.Row.DeepClone();
                    row["Description"] = s.Descriptions.GetValueOrDefault(language.LanguageID);
                    row["BusinessHour"] = s.BusinessHourTexts.GetValueOrDefault(language.LanguageID);
                    return row;
                }),
                Characteristic = stores.SelectMany(s => s.Characteristics.Select(x => WithStore(x, s, "StoreId"))),
                DeliveryCosts = stores.SelectMany(s => s.DeliveryCosts.Select(x => WithStore(x, s, "StoreID"))),
                BusinessHour = stores.SelectMany(s => BusinessHours(s)),
                CharacteristicStoreFreeText = stores.SelectMany(s => FreeTexts(s)),
            };
        }

        /// <summary>One store in full, shaped as the library's StoreObject.</summary>
        internal static object StoreObject(Store s, Language language)
        {
            return new
            {
                store = Pick(s.Row, StoreFields),
                entity = Pick(s.Row, EntityFields),
                address = Pick(s.Row, AddressFields),
                translation = new { EntityId = (long)s.Row["EntityID"], Description = s.Descriptions.GetValueOrDefault(language.LanguageID), BusinessHour = s.BusinessHourTexts.GetValueOrDefault(language.LanguageID) },
                StoreBusinessHour = BusinessHours(s),
                StoreCharacteristics = s.Characteristics.Select(x => WithStore(x, s, "StoreId")),
                StoreCharacteristicsFreeText = FreeTexts(s),
                DeliveryCosts = s.DeliveryCosts.Select(x => WithStore(x, s, "StoreID")),
                s.Phones,
                SectionContentImages = s.Images.Select(i => new { ImagePath = i }),
            };
        }

        static JObject WithStore(JObject row, Store store, string name)
        {
            var copy = (JObject)row.DeepClone();
            copy[name] = store.StoreID;
            return copy;
        }

        static IEnumerable<object> BusinessHours(Store s)
        {
            return s.BusinessHours.Select(h => new { h.Id, StoreID = s.StoreID, h.DayOfWeek, h.TimeOpen, h.WorkingTime });
        }

        static IEnumerable<object> FreeTexts(Store s)
        {
            return s.FreeTexts.Select(f => new { StoreId = s.StoreID, f.CharacteristicId, f.Value });
        }
    }
}
