// Stands in for the restaurant platform's API server and its loyalty API server: builds and starts
// the one ASP.NET Core app that serves both on a loopback address.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public static class ApiHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        static readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        static string seedPath;

        /// <summary>The data of the server started in this process.</summary>
        public static State State { get; private set; }

        /// <summary>
        /// Builds the app on url (port 0 picks a free port) with its state read from the seed file
        /// (seed.json beside the server when none is given).
        /// </summary>
        public static WebApplication Build(string url = DefaultUrl, string seed = null)
        {
            seedPath = seed ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            State = State.Load(seedPath);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            // One request at a time, so each answer sees and leaves a whole state. An update socket
            // stays open as long as the app keeps it and takes no turn: it only sends what the
            // requests that change the state give it.
            app.UseWebSockets();
            app.Use(async (context, next) =>
            {
                if (context.WebSockets.IsWebSocketRequest)
                {
                    await next(context);
                    return;
                }
                await gate.WaitAsync();
                try
                {
                    await next(context);
                }
                catch (Exception ex) when (ex is JsonReaderException || ex is System.Text.Json.JsonException)
                {
                    await Error(StatusCodes.Status400BadRequest, "The body is not valid JSON: " + ex.Message).ExecuteAsync(context);
                }
                finally
                {
                    gate.Release();
                }
            });

            LoyaltyApi.Map(app);
            PlatformApi.Map(app);
            OrdersApi.Map(app);
            PaymentsApi.Map(app);
            ReservationApi.Map(app);
            AccountApi.Map(app);
            RatingApi.Map(app);
            PlacesApi.Map(app);
            LoyaltyCardsApi.Map(app);
            KioskApi.Map(app);
            MiscApi.Map(app);
            StoresApi.Map(app);
            CatalogueApi.Map(app);
            return app;
        }

        /// <summary>Starts the server and gives the address it listens on, e.g. "http://127.0.0.1:5080/".</summary>
        public static async Task<string> StartAsync(string url = DefaultUrl, string seed = null)
        {
            var app = Build(url, seed);
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return address.TrimEnd('/') + "/";
        }

        /// <summary>Puts the state back to the seed: every card, client, code and record made since is gone.</summary>
        public static void Reset()
        {
            gate.Wait();
            try
            {
                State = State.Load(seedPath);
            }
            finally
            {
                gate.Release();
            }
        }

        internal static IResult Json(object value, int status = StatusCodes.Status200OK)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json", null, status);
        }

        /// <summary>The error body both servers send: { "ErrorCode": n, "ErrorMessage": "…" }.</summary>
        internal static IResult Error(int status, string message, int? errorCode = null)
        {
            return Json(new { ErrorCode = errorCode ?? status, ErrorMessage = message }, status);
        }

        /// <summary>
        /// The request's JSON body, whichever serializer wrote it ("\/Date(…)\/" dates included);
        /// an empty object when there is none. A body that is not strict JSON (a trailing comma,
        /// which Json.NET alone lets through) is refused.
        /// </summary>
        internal static async Task<JObject> Body(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
                return new JObject();
            using (System.Text.Json.JsonDocument.Parse(text)) { }
            return JObject.Parse(text);
        }

        internal static string Query(HttpContext context, string name)
        {
            var value = context.Request.Query[name].ToString();
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
