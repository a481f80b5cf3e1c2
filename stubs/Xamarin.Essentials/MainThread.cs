// Stand-in for Xamarin.Essentials.MainThread: the main thread is the one Xamarin.Forms' Device
// posts to, so the question goes to the platform services behind Device.
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;
    }
}
