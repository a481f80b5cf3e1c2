// Stands in for Xamarin.Essentials' Android Platform: the activity it works with and the permission
// results it is handed (the device calls themselves stand in stubs/Xamarin.Essentials).
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>
        /// Essentials asks for no permission on this phone, so no request waits for a result.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
