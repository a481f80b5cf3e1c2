// Stands in for the restaurant platform's API server (api/…): the app clients' accounts: log in by
// user name and password or by a social sign-in, user names, password reset and change, favourite
// stores, addresses, the profile photo and the images a client submitted to stores.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class AccountApi
    {
        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api");
            var client = SignedIn(api.MapGroup("client"));

            api.MapGet("client/login", (HttpContext c) =>
            {
                var found = ByUserName(Query(c, "username"));
                if (found?.Password == null || found.Password != Query(c, "password"))
                    return Error(StatusCodes.Status401Unauthorized, "Wrong user name or password");
                return Json(Login(found));
            });
            // "0" when the user name is taken, else the validation code sent for it.
            api.MapGet("client/Exist", (HttpContext c) =>
            {
                var username = Query(c, "username");
                if (string.IsNullOrWhiteSpace(username))
                    return Error(StatusCodes.Status400BadRequest, "username is required");
                return LoyaltyApi.ValidationCode(ByUserName(username) != null, "username:" + username.Trim().ToLowerInvariant(), null);
            });
            api.MapGet("client/resetpassword", (HttpContext c) =>
            {
                var email = Query(c, "email");
                var found = State.Clients.FirstOrDefault(x => email != null && (Same(x.Email, email) || Same(x.Username, email)));
                if (found == null)
                    return Error(StatusCodes.Status404NotFound, "No client has this e-mail");
                State.ResetRequests.Add(new ResetRequest { Channel = "Email", COD_CARTAO = found.ExternalCardID, Email = found.Email, Date = DateTime.Now });
                return Json(true);
            });
            // The social service is not asked: the id and token handed in sign in the client that id
            // signed in before, or a new client made from the name, e-mail, phone and photo sent.
            api.MapPost("client/ExternalLogin", async Task<IResult> (HttpContext c) =>
            {
                var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
                string Field(string name) => form == null || string.IsNullOrEmpty(form[name]) ? null : form[name].ToString();
                if (Field("id") == null || Field("token") == null)
                    return Error(StatusCodes.Status400BadRequest, "id and token are required");
                var key = Field("mode") + ":" + Field("id");
                var found = State.ExternalLogins.TryGetValue(key, out var clientId) ? State.Clients.FirstOrDefault(x => x.ClientID == clientId) : null;
                if (found == null)
                {
                    clientId = State.Clients.Select(x => x.ClientID).DefaultIfEmpty(0).Max() + 1;
                    found = new Client
                    {
                        ClientID = clientId,
                        UserID = clientId + 1000,
                        Name = Field("name"),
                        Email = Field("email"),
                        PhoneNumber = Field("phone"),
                        Image = Field("photo"),
                        PreferedLanguageID = State.Languages.First().LanguageID,
                    };
                    State.Clients.Add(found);
                    State.ExternalLogins[key] = clientId;
                }
                return Json(Login(found));
            });
            // The images a client submitted to the stores, newest first.
            api.MapGet("store/ClientSubmetedImages", (HttpContext c) => Json(new
            {
                Data = State.ClientStoreImages.Where(i => i.ClientID.ToString() == Query(c, "clientId")).OrderByDescending(i => i.Date)
                    .Select(i => new { i.ClientStoreImageID, i.StoreID, i.ImagePath, i.Date }),
            }));

            client.MapPut("changepassword", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                // Error code 1, as the loyalty API answers a wrong current password.
                if (ClientOf(c).Password == null || (string)body["currentPassword"] != ClientOf(c).Password)
                    return Error(StatusCodes.Status400BadRequest, "The current password is wrong", 1);
                if (string.IsNullOrEmpty((string)body["newPassword"]))
                    return Error(StatusCodes.Status400BadRequest, "newPassword is required");
                ClientOf(c).Password = (string)body["newPassword"];
                return Json(true);
            });
            client.MapPost("favoritestores/add", (HttpContext c) =>
            {
                var store = State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(c, "storeId"));
                if (store == null)
                    return Error(StatusCodes.Status404NotFound, "No such store");
                if (!ClientOf(c).FavoriteStores.Contains(store.StoreID))
                    ClientOf(c).FavoriteStores.Add(store.StoreID);
                return Json(true);
            });
            client.MapDelete("favoritestores/delete", (HttpContext c) =>
            {
                if (ClientOf(c).FavoriteStores.RemoveAll(id => id.ToString() == Query(c, "storeId")) == 0)
                    return Error(StatusCodes.Status404NotFound, "The store is not a favourite");
                return Json(true);
            });
            client.MapGet("getAddresses", (HttpContext c) =>
                Json(State.ClientAddresses.Where(a => a.ClientID == ClientOf(c).ClientID).Select(Address)));
            client.MapPost("addAddress", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                if (string.IsNullOrWhiteSpace((string)body["Street"]))
                    return Error(StatusCodes.Status400BadRequest, "Street is required");
                var address = body.ToObject<ClientAddress>();
                address.AddressID = State.ClientAddresses.Select(a => a.AddressID).DefaultIfEmpty(0).Max() + 1;
                address.ClientID = ClientOf(c).ClientID;
                State.ClientAddresses.Add(address);
                return Json(Address(address));
            });
            // The photo is kept and its path given back; the profile names it once updated with it.
            client.MapPost("UploadPhoto", async Task<IResult> (HttpContext c) =>
            {
                if (Query(c, "clientID") != ClientOf(c).ClientID.ToString())
                    return Error(StatusCodes.Status403Forbidden, "clientID is not the bearer token's client");
                var photo = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files["photo"] : null;
                if (photo == null || photo.Length == 0)
                    return Error(StatusCodes.Status400BadRequest, "The photo is missing");
                var bytes = new MemoryStream();
                await photo.CopyToAsync(bytes);
                var path = string.Format("galvafen/clients/{0}/photo-{1}{2}", ClientOf(c).ClientID, State.Photos.Count + 1, Path.GetExtension(photo.FileName));
                State.Photos[path] = bytes.ToArray();
                return Json(path);
            });
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static Client ByUserName(string username)
        {
            return string.IsNullOrWhiteSpace(username) ? null : State.Clients.FirstOrDefault(x => Same(x.Username, username));
        }

        static object Address(ClientAddress a)
        {
            return new { a.AddressID, a.Street, a.City, a.ZipCode, a.ZipCodeCity, a.Description };
        }
    }
}
