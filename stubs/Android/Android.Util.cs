// Stands in for Android.Util (display metrics, the attribute set, and Log, whose calls become console
// lines), Android.Runtime (the generated-enum marker and the resource id manager), Android.Manifest,
// Android.Resource, Android.Net.Uri and Java.Lang.Object.
using System;
using Phone;

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; }
        public int DensityDpi { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public interface IAttributeSet
    {
    }

    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        public static int Wtf(string tag, string msg) => Write("A", tag, msg);

        static int Write(string priority, string tag, string msg)
        {
            Screen.Show("log", priority + "/" + tag + ": " + msg);
            return msg.Length;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Would renumber the ids of resources that come from library packages; the app takes none.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Attribute
        {
            public const int ProgressBarStyleHorizontal = 0x01010078;
        }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
