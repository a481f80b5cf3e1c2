/*
 * Shows a splash screen while startup runs in the background: it switches to English unless the
 * device language is Portuguese, loads news and restaurant models, then replaces the main page
 * with RootPage if a login succeeds, or otherwise with the authentication landing page.
 */
using GalvaFen.Core;
using GalvaFen.Models;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        /// <summary>
        /// Only reaches RootPage, and only when the login check succeeds.
        /// </summary>
        private bool GoToNotification;

        public SplashPage(bool goToNotification = false)
        {
            GoToNotification = goToNotification;

            InitializeComponent();
        }

        private async void InitializeApplication()
        {
            await Task.Yield();

            // Initialize the Manager.
            RestaurantApp.Manager manager = ApplicationManager.Instance;

            // Set the culture of the App based on current language.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName != "pt")
                manager.SetLanguage("en-GB");

            // Get news models.
            await NewsModel.GetNewsModelsAsync();

            // Get restaurant models.
            await RestaurantModel.GetRestaurantModelsAsync();

            Page page = null;

            // Check if user is connected.
            if (manager.UserLogin(true, true))
				page = new RootPage(this.GoToNotification);
            else
                page = new NavigationPage(new AuthenticationLandingPage());

            // InitializeApplication runs inside Task.Run, so replacing MainPage is sent back to
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = page;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The loading runs off the UI thread so the splash stays visible, and it starts again
            // each time the page appears.
            Task.Run(InitializeApplication);
        }
    }
}
