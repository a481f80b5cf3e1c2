// Stand-in for Xamarin.Essentials.Share: the text is handed to the system share sheet, which here
// records it.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(string text, string title)
        {
            DeviceRequests.Record("Share.RequestAsync " + title + ": " + text);
            return Task.CompletedTask;
        }
    }
}
