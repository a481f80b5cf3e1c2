// Stand-in for Xamarin.Essentials.Launcher: the link is handed to the system, which here records it.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            return TryOpenAsync(new Uri(uri));
        }

        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            DeviceRequests.Record("Launcher.TryOpenAsync " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }
}
