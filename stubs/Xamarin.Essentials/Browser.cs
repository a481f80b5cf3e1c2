// Stand-in for Xamarin.Essentials.Browser: the page is handed to the system browser, which here
// records it.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            DeviceRequests.Record("Browser.OpenAsync " + new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }
}
