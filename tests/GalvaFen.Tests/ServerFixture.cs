using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using KeyChain.Net;
using RestaurantApp;

namespace GalvaFen.Tests
{
    /// <summary>
    /// One API server stand-in for the whole test run, on a free loopback port. It starts when the
    /// test assembly loads, so the settings point at it before any library type reads them (the
    /// loyalty and outside services' addresses are read once per process).
    /// </summary>
    public static class ServerFixture
    {
        public static string Address { get; private set; }

        [ModuleInitializer]
        internal static void Start()
        {
            Address = ApiServer.ApiHost.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("GALVAFEN_API_URL", Address);
            Environment.SetEnvironmentVariable("GALVAFEN_LOYALTY_URL", Address);
            // The outside services' stand-ins, each under its own path.
            Environment.SetEnvironmentVariable("GALVAFEN_FACEBOOK_URL", Address + "facebook/");
            Environment.SetEnvironmentVariable("GALVAFEN_FOURSQUARE_URL", Address + "foursquare/");
            Environment.SetEnvironmentVariable("GALVAFEN_GOOGLE_MAPS_URL", Address + "googlemaps/");
            Environment.SetEnvironmentVariable("GALVAFEN_GOOGLE_APIS_URL", Address + "googleapis/");
            Environment.SetEnvironmentVariable("GALVAFEN_YELP_URL", Address + "yelp/");
            Environment.SetEnvironmentVariable("GALVAFEN_ZOMATO_URL", Address + "zomato/");
            Environment.SetEnvironmentVariable("GALVAFEN_MOBILEPAYMENT_URL", Address + "mobilepayment/");
            Environment.SetEnvironmentVariable("GALVAFEN_SOCKET_URL", "ws" + Address.TrimEnd('/').Substring(4));
        }
    }

    /// <summary>
    /// Base of the tests that use the server: each test starts from the seed data.
    /// </summary>
    public abstract class ServerTest
    {
        protected ServerTest()
        {
            ApiServer.ApiHost.Reset();
        }

        /// <summary>
        /// A Manager built with the arguments the app's ApplicationManager passes, on an empty key chain.
        /// </summary>
        protected static Manager NewManager()
        {
            return new Manager("YOUR_APP_ID", "YOUR_AUTH_KEY", new MemoryKeyChain(), Environment.GetEnvironmentVariable("GALVAFEN_API_URL"),
                1, 1009, "YOUR_HOTSPOT", true, false, Environment.GetEnvironmentVariable("GALVAFEN_SOCKET_URL"), false, false, null, null);
        }
    }

    /// <summary>
    /// The key chain in memory.
    /// </summary>
    public class MemoryKeyChain : IKeyChainHelper
    {
        private readonly Dictionary<string, string> keys = new Dictionary<string, string>();

        public string GetKey(string key)
        {
            return keys.TryGetValue(key, out var value) ? value : null;
        }

        public bool SetKey(string key, string value)
        {
            keys[key] = value;
            return true;
        }

        public bool DeleteKey(string key)
        {
            return keys.Remove(key);
        }
    }
}
