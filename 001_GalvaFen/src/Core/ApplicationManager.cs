using System;
using KeyChain.Net;

using RestaurantApp;

namespace GalvaFen.Core
{
    public static class ApplicationManager
    {
        public static IKeyChainHelper KeyChainHelper { get; set; }

        private static Manager _instance;
        /// <summary>
        /// Lazily builds one shared booking manager; KeyChainHelper must be set before first
        /// access, as it is passed in then.
        /// </summary>
        public static Manager Instance
        {
            get
            {
                if (_instance == null)
                {
                    string AppId = "YOUR_APP_ID";
                    string AuthKey = "YOUR_AUTH_KEY";
                    string ApiUrl = Environment.GetEnvironmentVariable("GALVAFEN_API_URL") ?? "https://api.ixrovex.com/";
                    string Hotspot = "YOUR_HOTSPOT";
                    int? TenantId = 1;
                    // Tenant and entity type values sent to the booking API.
                    int? EntityType = 1009;
                    bool HydrationWaitForRefresh = true;
                    bool HydrationFullLoad = false;
                    string HydrationIdsFile = Environment.GetEnvironmentVariable("GALVAFEN_SOCKET_URL");

                    _instance = new Manager(AppId, AuthKey, KeyChainHelper, ApiUrl, TenantId, EntityType, Hotspot, HydrationWaitForRefresh, HydrationFullLoad, HydrationIdsFile, false, false, null, null);
                }
                return _instance;
            }
        }
    }
}
