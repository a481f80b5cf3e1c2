/*
 * Landing page that pushes either the login-selection page or the registration-selection page onto
 * the navigation stack, depending on which button was clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationLandingPage : ContentPage
    {

        private void LoginButtonClickedEvent(object sender, EventArgs e)
        {
            // The page is pushed rather than replacing the root, so back navigation returns to
            // this landing page.
            Navigation.PushAsync(new AuthenticationLoginSelectionPage(false, null, null));
        }

        private void RegistrationButtonClickedEvent(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AuthenticationRegistrationSelectionPage());
        }

        public AuthenticationLandingPage()
        {
            // This wires up the XAML-declared buttons to the click handlers above.
            InitializeComponent();
        }
    }
}
