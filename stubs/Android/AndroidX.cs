// Stands in for AndroidX.Core (NotificationCompat.Builder, ActivityCompat, ContextCompat) and names
// Google.Android.Material.BottomNavigation's BottomNavigationView, the tab bar of a tabbed page.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Phone;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            /// <summary>
            /// Auto-cancel, defaults and the time are ignored here, as is the content info below;
            /// AndroidX stores each on the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetDefaults(int defaults) => this;

            public Builder SetWhen(long when) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentInfo(string info) => this;

            public Notification Build() => notification;
        }
    }

    public static class ActivityCompat
    {
        /// <summary>
        /// The person grants what is asked: the answer comes back to the activity on the main queue.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Screen.Show("permission", string.Join(", ", permissions) + ": granted");
            lock (AndroidX.Core.Content.ContextCompat.Granted)
                AndroidX.Core.Content.ContextCompat.Granted.UnionWith(permissions);
            activity.RunOnUiThread(() => activity.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(_ => Permission.Granted).ToArray()));
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        internal static readonly HashSet<string> Granted = new HashSet<string>();

        // The app ships no colour resources.
        public static int GetColor(Context context, int id) =>
            throw new Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));

        /// <summary>
        /// Here a permission counts as granted only after RequestPermissions asked for it in this
        /// process; on Android, permissions granted at install or in an earlier run also answer
        /// Granted.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            lock (Granted)
                return Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : global::Android.Views.ViewGroup
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }
    }
}
