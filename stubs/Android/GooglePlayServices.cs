// Stands in for Google Play services (Android.Gms.Common) and Firebase (FirebaseApp, the messaging
// service and its messages). Play services answer available unless a caller sets another state;
// Firebase delivers no message unless a caller hands one to the service.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
    }

    public class GoogleApiAvailability
    {
        static readonly Dictionary<int, string> errors = new Dictionary<int, string>
        {
            { ConnectionResult.ServiceMissing, "SERVICE_MISSING" },
            { ConnectionResult.ServiceVersionUpdateRequired, "SERVICE_VERSION_UPDATE_REQUIRED" },
            { ConnectionResult.ServiceDisabled, "SERVICE_DISABLED" },
            { ConnectionResult.ServiceInvalid, "SERVICE_INVALID" },
        };

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The phone's Play services state, a ConnectionResult; a caller may set another.
        /// </summary>
        public int State { get; set; } = ConnectionResult.Success;

        public int IsGooglePlayServicesAvailable(Context context) => State;

        // The states that the person can resolve by installing, updating or enabling Play services.
        public bool IsUserResolvableError(int errorCode) => errors.ContainsKey(errorCode);

        public string GetErrorString(int errorCode) =>
            errorCode == ConnectionResult.Success ? "SUCCESS"
            : errors.TryGetValue(errorCode, out var error) ? error : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
    }
}

namespace Firebase
{
    public class FirebaseApp
    {
        FirebaseApp()
        {
        }

        static FirebaseApp instance;

        public static FirebaseApp InitializeApp(Context context) => instance ?? (instance = new FirebaseApp());
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    /// <summary>
    /// A push message as a caller builds it: data fields, a notification part, or both.
    /// </summary>
    public class RemoteMessage
    {
        readonly Notification notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
        {
            Data = data ?? new Dictionary<string, string>();
            this.notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}
