/*
 * Starts the Android app: it registers a key chain helper, initializes Xamarin.Essentials and
 * Xamarin.Forms, loads the shared App, and then sets up Firebase with a Google Play Services
 * check. The running activity is exposed through a static property. When launch intent extras
 * carry a title or a message, they are forwarded through MessagingCenter as a pending
 * notification. Permission results go to Xamarin.Essentials before the base handling.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using GalvaFen.Core;
using GalvaFen.Core.Utils;
using Android.Gms.Common;
using Firebase;
using KeyChain.Net;
using KeyChain.Net.XamarinAndroid;
using Unified.Droid.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaFen.Droid
{
    [Activity(Label = "My Harbor Group", Icon = "@mipmap/launcher_foreground", Theme = "@style/MainTheme",
              MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        private const string KEY_STORE_FILE_PROTECTION_PASSWORD = "KEY_STORE_PASSWORD_PLACEHOLDER";

        public static Activity Activity { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The helper receives a lambda instead of the context, so ApplicationContext is read
            // each time the helper calls it; it is assigned before App is constructed below.
            ApplicationManager.KeyChainHelper = new KeyChainHelper(() => ApplicationContext, KEY_STORE_FILE_PROTECTION_PASSWORD);

            // Both layouts are set before base.OnCreate, which is where FormsAppCompatActivity
            // uses them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(false));
            // Activity is set only after LoadApplication returns, so code running inside the App
            // constructor cannot see this instance through it.
            Activity = this;

            ScreenUtils.InitializeScreenUtils(Resources.DisplayMetrics);

            XFPopUpAndroid.Init(this);
            InitializeNotifications();

            // A null Intent leaves extras null, which skips the notification handling.
            var extras = this.Intent?.Extras;

            if (extras != null)
            {
                // Extract data from extras
                var notificationData = extras.KeySet().ToList().ToDictionary(s => s, s => extras.Get(s).ToString());

                notificationData.TryGetValue("title", out var title);
                notificationData.TryGetValue("message", out var message);

                // The method returns only when both values are blank; for example, a title with no
                // message extra still sends.
                if (string.IsNullOrWhiteSpace(title) &&
                    string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                // Only subscribers registered under "PendingNotification" receive the object.
                MessagingCenter.Send(new NotificationObject(title, message), "PendingNotification");
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials gets the result first so that its own pending permission requests can
            // complete.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void InitializeNotifications()
        {
            try
            {
                FirebaseApp.InitializeApp(this);

                int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
                // An unavailable Play Services only produces a dialog, and start-up continues.
                if (resultCode != ConnectionResult.Success)
                {
                    string errorMessage = "";
                    if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    {
                        errorMessage = GoogleApiAvailability.Instance.GetErrorString(resultCode);
                    }
                    else
                    {
                        errorMessage = "This device is not supported";
                    }
                    IxroVex.Unified.UnifiedDroidUtils.ShowDialog(new IxroVex.Unified.UnifiedDroidUtils.DialogOptions(this)
                    {
                        Title = "Notificações desactivadas",
                        Message = errorMessage
                    });
                }
            }
            catch (Exception e)
            {
                LogUtils.LogError( "MyHarbor","InitializeNotifications:s "+ e.Message);
                // After logging, the exception propagates out of OnCreate.
                throw;
            }
        }
    }
}
