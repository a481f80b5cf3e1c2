/*
 * Loading overlay, hidden at start, that Show and Hide toggle from any thread by applying
 * visibility on the main thread.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingView : ContentView
    {
        public LoadingView()
        {
            InitializeComponent();
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
            // With all flags proportional, these bounds size the view to zero within an
            // AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 0, 0));
            IsVisible = false;
        }

        private void ToggleVisibility(bool setVisible)
        {
            if (!MainThread.IsMainThread)
            {
                // Off the main thread, the change is queued and applied later, so IsVisible is
                // still unchanged when this call returns.
                Device.BeginInvokeOnMainThread(() => ToggleVisibility(setVisible));
                return;
            }

            IsVisible = setVisible;
        }

        public void Show()
        {
            ToggleVisibility(true);
        }

        public void Hide()
        {
            ToggleVisibility(false);
        }
    }
}
