/*
 * Shows a restaurant model as the page's binding context and decides where web view links open.
 * Local file URLs load inside the view, while other URLs are handed to the system launcher and
 * their in-view load is cancelled.
 */
using GalvaFen.Models;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestaurantConceptPage
    {
        public RestaurantModel Model
        {
            get { return BindingContext as RestaurantModel; }
            private set { BindingContext = value; }
        }
        public RestaurantConceptPage(RestaurantModel model)
        {
            // The model is assigned before InitializeComponent, so the XAML bindings find it when
            // they are created.
            Model = model;
            InitializeComponent();
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        void WebView_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            try
            {
                if (e.Url.StartsWith("file:"))
                {
                    e.Cancel = false;
                    return;
                }

                // If a URL can't be parsed, this throws and the empty catch skips the cancel step.
                var uri = new System.Uri(e.Url);
                if (uri != null)
                {
                    Xamarin.Essentials.Launcher.TryOpenAsync(uri);
                }

                e.Cancel = true;
            }
            catch { }
        }
    }
}
