// Stands in for the restaurant platform's update sockets ({socket address}/UpdateData and
// /UpdateKioskConfiguration) and its kiosk API (api/kiosk/…): a request that changes a store or a
// kiosk configuration sends Manager.UpdateData's JSON to the sockets open on that path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    public static class KioskApi
    {
        /// <summary>The sockets open (or being opened) by path.</summary>
        static readonly List<(string Path, Task<WebSocket> Socket)> sockets = new List<(string, Task<WebSocket>)>();

        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            // Runs inside the one-request-at-a-time turn, so the sockets hear of each change in order.
            app.Use(async (context, next) =>
            {
                if (HttpMethods.IsGet(context.Request.Method) || context.WebSockets.IsWebSocketRequest)
                {
                    await next(context);
                    return;
                }
                var stores = State.Stores.ToDictionary(s => s.StoreID, s => JsonConvert.SerializeObject(s));
                var configurations = State.KioskConfigurations.ToDictionary(c => (long)c["KioskConfigurationID"], c => c.ToString());
                await next(context);
                foreach (var store in State.Stores.Where(s => stores.GetValueOrDefault(s.StoreID) != JsonConvert.SerializeObject(s)))
                    await Send("UpdateData", new { Store = store.StoreID });
                foreach (var c in State.KioskConfigurations.Where(c => configurations.GetValueOrDefault((long)c["KioskConfigurationID"]) != c.ToString()))
                    await Send("UpdateKioskConfiguration", new { Store = (long)c["StoreID"], KioskConfiguration = (long)c["KioskConfigurationID"] });
            });

            foreach (var path in new[] { "UpdateData", "UpdateKioskConfiguration" })
                app.Map(path, async (HttpContext c) =>
                {
                    if (!c.WebSockets.IsWebSocketRequest)
                    {
                        c.Response.StatusCode = StatusCodes.Status400BadRequest;
                        return;
                    }
                    // Listed before the handshake ends, so a change made once the app sees the socket open reaches it.
                    var accepted = new TaskCompletionSource<WebSocket>();
                    var entry = (path, accepted.Task);
                    lock (sockets)
                        sockets.Add(entry);
                    try
                    {
                        var socket = await c.WebSockets.AcceptWebSocketAsync();
                        accepted.SetResult(socket);
                        // What the app sends is read and left, until it closes the socket.
                        var buffer = new byte[1024];
                        while ((await socket.ReceiveAsync(buffer, c.RequestAborted)).MessageType != WebSocketMessageType.Close)
                        {
                        }
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    }
                    catch (Exception)
                    {
                        // A dropped socket ends as a closed one.
                        accepted.TrySetCanceled();
                    }
                    finally
                    {
                        lock (sockets)
                            sockets.Remove(entry);
                    }
                });

            var api = app.MapGroup("api");
            // The store's own fields (as the store rows name them, ids aside), as the platform's back office changes them.
            api.MapPut("store/update", async Task<IResult> (HttpContext c) =>
            {
                var store = State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(c, "storeID"));
                if (store == null)
                    return Error(StatusCodes.Status404NotFound, "No such store");
                foreach (var field in (await Body(c.Request)).Properties().Where(p => store.Row[p.Name] != null && !p.Name.EndsWith("ID")))
                    store.Row[field.Name] = field.Value;
                return Json(StoreObject(store, State.Language(LanguageID(c))));
            });

            api.MapGet("kiosk/get", (HttpContext c) =>
            {
                var kiosk = State.Kiosks.FirstOrDefault(k => k.AccessCode == Query(c, "accessCode"));
                if (kiosk == null)
                    return Error(StatusCodes.Status401Unauthorized, "Unknown access code");
                var token = State.NewToken();
                State.KioskTokens[token] = kiosk.KioskID;
                return Json(new
                {
                    Kiosk = new { kiosk.KioskID },
                    AccessToken = token,
                    KioskConfiguration = Configuration(kiosk.KioskConfigurationID),
                    kiosk.TakeAwayFeeProductIds,
                    kiosk.RestaurantFeeProductIds,
                    kiosk.BagFeeProductIds,
                    Products_Templates = kiosk.ProductsTemplates,
                    Media_Schedules = kiosk.MediaSchedules,
                    kiosk.KioskSuggestionFamily,
                    kiosk.ConfigShowUnavailableProducts,
                });
            });
            // The settings of a kiosk configuration, as the back office changes them; the kiosks using it hear of it on their socket.
            api.MapPut("kiosk/UpdateKioskConfiguration", async Task<IResult> (HttpContext c) =>
            {
                var configuration = long.TryParse(Query(c, "kioskConfigurationID"), out var id) ? Configuration(id) : null;
                if (configuration == null)
                    return Error(StatusCodes.Status404NotFound, "No such kiosk configuration");
                foreach (var field in (await Body(c.Request)).Properties().Where(p => !p.Name.EndsWith("ID")))
                    configuration[field.Name] = field.Value;
                return Json(configuration);
            });
            api.MapPost("kiosk/acknowledgesocketmessage", (HttpContext c) =>
            {
                var kiosk = Caller(c);
                if (kiosk == null)
                    return Error(StatusCodes.Status401Unauthorized, "The bearer token is not this kiosk's");
                kiosk.DataUpdate = Date(Query(c, "dataUpdate")) ?? kiosk.DataUpdate;
                kiosk.KioskConfigurationUpdate = Date(Query(c, "kioskConfigurationUpdate")) ?? kiosk.KioskConfigurationUpdate;
                return Json(true);
            });
            api.MapPost("kiosk/UpdateKioskStatus", async Task<IResult> (HttpContext c) =>
            {
                var kiosk = Caller(c);
                if (kiosk == null)
                    return Error(StatusCodes.Status401Unauthorized, "The bearer token is not this kiosk's");
                kiosk.Status = await Body(c.Request);
                kiosk.StatusDate = DateTime.Now;
                return Json(true);
            });
        }

        /// <summary>How many sockets are open on the path ("UpdateData" or "UpdateKioskConfiguration").</summary>
        public static int OpenSockets(string path)
        {
            lock (sockets)
                return sockets.Count(s => s.Path == path && s.Socket.IsCompletedSuccessfully && s.Socket.Result.State == WebSocketState.Open);
        }

        static JObject Configuration(long id)
        {
            return State.KioskConfigurations.FirstOrDefault(c => (long)c["KioskConfigurationID"] == id);
        }

        /// <summary>The kiosk named by kioskID, when the bearer token was issued to it.</summary>
        static Kiosk Caller(HttpContext c)
        {
            var token = Bearer(c);
            return token != null && State.KioskTokens.TryGetValue(token, out var id) && id.ToString() == Query(c, "kioskID")
                ? State.Kiosks.FirstOrDefault(k => k.KioskID == id) : null;
        }

        static DateTime? Date(string text)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;
        }

        /// <summary>Sends the update, as Manager.UpdateData's JSON, to every socket open on the path.</summary>
        static async Task Send(string path, object update)
        {
            var message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(update));
            List<Task<WebSocket>> open;
            lock (sockets)
                open = sockets.Where(s => s.Path == path).Select(s => s.Socket).ToList();
            foreach (var accepted in open)
            {
                try
                {
                    await (await accepted).SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception)
                {
                    // The socket closed meanwhile.
                }
            }
        }
    }
}
