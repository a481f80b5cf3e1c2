// Stands in for Android.App: the manifest attributes, Activity, Application, Service, Instrumentation
// (which the phone uses to create an activity), Dialog and AlertDialog (shown as console lines), and
// the notification manager, channels and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Phone;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();

        public override Context ApplicationContext => this;
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Looper MainLooper => Looper.MainLooper;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Runs the action at once on the main thread, else posts it to the main queue.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    /// <summary>
    /// What the system uses to drive an activity's life cycle.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
    }

    public class Dialog
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        public Window Window { get; } = new Window();

        internal View ContentView { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        internal bool IsShowing { get; private set; }

        /// <summary>
        /// Always answers true and changes nothing on the window, whatever the featureId, whereas
        /// Android's Dialog turns the feature on for its window.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;

        public void SetContentView(View view) => ContentView = view;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void Show()
        {
            IsShowing = true;
            Screen.Show("dialog", Describe(), Shown);
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Screen.Show("dialog dismissed", Describe(), Shown);
        }

        /// <summary>
        /// A dialog holding Forms content is recorded with that content; any other with itself.
        /// </summary>
        object Shown => (object)(ContentView as Xamarin.Forms.Platform.Android.IVisualElementRenderer)?.Element ?? this;

        internal virtual string Describe() => ContentView == null ? "(empty)" : ContentView.Describe();
    }

    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context)
        {
        }

        public event EventHandler CancelEvent;

        internal string Title { get; private set; }
        internal string Message { get; private set; }
        internal string[] Items { get; private set; }
        internal List<string> Buttons { get; } = new List<string>();

        internal override string Describe() =>
            Title + ": " + Message
            + (Items == null ? "" : " {" + string.Join(" | ", Items) + "}")
            + (ContentView == null ? "" : " " + ContentView.Describe())
            + (Buttons.Count == 0 ? "" : " [" + string.Join("] [", Buttons) + "]");

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            /// <summary>
            /// The theme is dropped, unlike Android, which styles the dialog with the given theme
            /// resource.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            /// <summary>
            /// Only the item texts are kept and the handler is never called, whereas Android calls
            /// it with the index of the tapped item.
            /// </summary>
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Items = items;
                return this;
            }

            public Builder SetView(View view)
            {
                dialog.SetContentView(view);
                return this;
            }

            /// <summary>
            /// None of the three button setters keeps its handler, so no click is delivered.
            /// Android calls the handler when the button is tapped and then dismisses the dialog.
            /// </summary>
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text);

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text);

            /// <summary>
            /// Every call returns the same dialog the builder made at construction, unlike Android,
            /// which builds a new AlertDialog on each Create.
            /// </summary>
            public AlertDialog Create() => dialog;

            Builder AddButton(string text)
            {
                dialog.Buttons.Add(text);
                return this;
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
    }

    public class Notification
    {
        internal string Title { get; set; }
        internal string Text { get; set; }
        internal string ChannelId { get; set; }
        internal int SmallIcon { get; set; }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        internal string Id { get; }
        internal string Name { get; }
        internal NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        internal bool Lights { get; private set; }
        internal long[] VibrationPattern { get; private set; }

        public void EnableLights(bool lights) => Lights = lights;

        public void SetVibrationPattern(long[] vibrationPattern) => VibrationPattern = vibrationPattern;
    }

    public class NotificationManager
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        /// <summary>
        /// A channel that exists already keeps its settings.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
            }
        }

        /// <summary>
        /// The id is ignored. On Android, a notification posted again with the same id replaces the
        /// earlier one.
        /// </summary>
        public void Notify(int id, Notification notification) =>
            Screen.Show("notification", notification.Title + ": " + notification.Text, notification);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }

    public class PendingIntent
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        /// <summary>
        /// The context, request code and flags are ignored, so OneShot has no effect here. Android
        /// uses them to match or create the system's pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent);
    }
}
