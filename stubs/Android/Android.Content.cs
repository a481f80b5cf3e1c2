// Stands in for Android.Content, Android.Content.PM and Android.Content.Res: the Context (with its
// files folder, named by ANDROID_FILES_DIR), Intent, the configuration enums and the Resources of a
// phone with a 1080 x 1920 screen at 420 dpi.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";

        static readonly Resources resources = new Resources();
        static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            { NotificationService, new Android.App.NotificationManager() },
            { LocationService, new Android.Locations.LocationManager() },
        };

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public Resources Resources => resources;

        public object GetSystemService(string name) => services.TryGetValue(name, out var service) ? service : null;

        /// <summary>
        /// The app's private files folder: ANDROID_FILES_DIR, or a folder under the system temp folder.
        /// </summary>
        internal string FilesPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("ANDROID_FILES_DIR");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "android-files");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
    }

    public class Intent
    {
        readonly Bundle extras = new Bundle();
        bool hasExtras;

        public Intent(Context packageContext, Type type)
        {
        }

        internal ActivityFlags Flags { get; private set; }

        public Bundle Extras => hasExtras ? extras : null;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras.PutString(name, value);
            hasExtras = true;
            return this;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        // The system dimensions, in dp, that the phone answers for with GetIdentifier(name, "dimen", "android").
        static readonly string[] systemDimensions = { "status_bar_height" };
        static readonly int[] systemDimensionDps = { 24 };
        const int systemDimensionBase = 0x01050000;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
        {
            Density = 2.625f,
            DensityDpi = 420,
            WidthPixels = 1080,
            HeightPixels = 1920,
        };

        /// <summary>
        /// The id of a named resource, or 0 when the phone has none by that name.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defType == "dimen" && defPackage == "android")
            {
                var index = Array.IndexOf(systemDimensions, name);
                if (index >= 0)
                    return systemDimensionBase + index;
            }
            return 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            var index = id - systemDimensionBase;
            if (index < 0 || index >= systemDimensions.Length)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return (int)Math.Round(systemDimensionDps[index] * DisplayMetrics.Density);
        }

        // The app ships no string resources.
        public string GetString(int id) => throw new NotFoundException("String resource ID #0x" + id.ToString("x"));

        public string[] GetStringArray(int id) => throw new NotFoundException("String array resource ID #0x" + id.ToString("x"));

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
