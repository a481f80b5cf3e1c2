/*
 * Handles Firebase Cloud Messaging events on Android. A refreshed token is registered with
 * ApplicationManager, together with a device identifier and the device name and model. An incoming
 * message has its title and body taken from the data payload when it has entries, and otherwise
 * from its notification part. The message is shown as an in-app popup when MainActivity.Activity
 * is set, and posted as a system notification when it is not.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using System;
using System.Collections.Generic;
using Firebase.Messaging;
using RestaurantApp;
using GalvaFen.Views;

using GalvaFen.Core;

namespace GalvaFen.Droid.Notifications
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMessagingService : Firebase.Messaging.FirebaseMessagingService
    {
        // Used both to create the channel on Android O and later and to build each notification,
        // so the two always refer to the same channel.
        readonly string NOTIFICATION_CHANNEL_ID = "pt.vellelix.mobile.galvafen";


        public override void OnNewToken(string token)
        {
            Log.Debug("Token","Instance ID Token: " + token);

            var uuid = ApplicationManager.Instance.GetUUID();
            if (String.IsNullOrWhiteSpace(uuid))
            {
                // With no stored UUID, O and later get a new random GUID, so each token refresh
                // without a stored value registers a different identifier; older versions use the
                // hardware serial.
                uuid = (Build.VERSION.SdkInt >= BuildVersionCodes.O) ? Guid.NewGuid().ToString() : Build.Serial;
            }

            ApplicationManager.Instance.RegisterDevice(Manager.PlatformEnum.Android, uuid, token, Build.Device, Build.Model, true);

            base.OnNewToken(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            string title = null;
            string body = null;
            // The data payload wins whenever it has any entry, even if a notification part is also
            // present; missing "title" or "body" keys leave the value null.
            if (message.Data.Count > 0)
            {
                //Data in push notification can be only set via API, via the other guys, you can only send a Notification title and body
                message.Data.TryGetValue("title", out title);
                message.Data.TryGetValue("body", out body);
            }
            else
            {
                title = message.GetNotification().Title;
                body = message.GetNotification().Body;
            }

            // The popup is UI and must run on the main thread of MainActivity.Activity. A process
            // started for the message alone has no activity, so the message becomes a notification.
            if (MainActivity.Activity == null)
            {
                SendNotification(title, body);
                return;
            }
            MainActivity.Activity.RunOnUiThread(() =>
            {
                try
                {
                    // Null title or body becomes an empty string before reaching the popup.
                    new PopUpView(title ?? "", body ?? "", "Fechar").Show();
                }
                catch (Exception)
                {
                    //Ignora exceções, pois não é essencial para notificar json
                }
            });
        }

        // Reads "title" and "body" from a data map and passes them on; an absent key gives null,
        // which the notification builder receives as is.
        void SendNotification(IDictionary<string, string> data)
        {
            string title;
            data.TryGetValue("title", out title);

            string body;
            data.TryGetValue("body", out body);

            SendNotification(title, body);
        }

        void SendNotification(string title, string body)
        {
            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            // Set the desired actions / flags in the intent object like Clear the Activity Stack in the Intent Flags
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra(title, body);

            // Tapping the notification reopens MainActivity, clearing the activities above it.
            var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, 0, intent, PendingIntentFlags.OneShot);
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

            // Notification channels exist only from O onward; creating a channel with an existing
            // id again leaves the system's existing channel in place, so repeating this on each
            // message is harmless.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var importance = NotificationImportance.Default;
                var notificationChannel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "Notification Channel", importance);
                notificationChannel.Description = "My ADM Channel";
                notificationChannel.EnableLights(true);
                notificationChannel.LightColor = (int)Color.Blue;
                // Pattern in milliseconds: wait 0, vibrate 1000, pause 500, vibrate 1000.
                notificationChannel.SetVibrationPattern(new long[] { 0, 1000, 500, 1000 });
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            var builder = new NotificationCompat.Builder(this, NOTIFICATION_CHANNEL_ID)
                .SetAutoCancel(true)
                .SetDefaults((int)NotificationDefaults.All)
                .SetWhen(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(Resource.Drawable.exclamation)
                .SetContentInfo("info");
            // A random id means a new notification normally appears beside earlier ones instead of
            // replacing them.
            notificationManager.Notify(new Random().Next(), builder.Build());
        }
    }
}
