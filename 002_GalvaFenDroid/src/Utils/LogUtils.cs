using Android.Util;

namespace GalvaFen.Core.Utils
{
    /// <summary>
    /// Writes the app's messages to the Android log under the given tag.
    /// </summary>
    public static class LogUtils
    {
        public static void LogError(string tag, string message)
        {
            Log.Error(tag, message);
        }
    }
}
