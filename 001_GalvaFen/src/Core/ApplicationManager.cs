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
        /// Lazily builds one shared Manager; KeyChainHelper must be set before first access, as it
        /// is passed in then.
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
                    string LoyaltyAppToken = "YOUR_HOTSPOT";
                    int? LoyaltyUnity = 1;
                    // Loyalty unity and company code sent to the loyalty API.
                    int? CodEmpresa = 1009;
                    bool LoadInit = true;
                    bool IsKiosk = false;
                    string UrlSocket = Environment.GetEnvironmentVariable("GALVAFEN_SOCKET_URL");

                    _instance = new Manager(AppId, AuthKey, KeyChainHelper, ApiUrl, LoyaltyUnity, CodEmpresa, LoyaltyAppToken, LoadInit, IsKiosk, UrlSocket, false, false, null, null);
                }
                return _instance;
            }
        }
    }
}
