/*
 * Signs a user in with a password, using whichever identifier the page was opened with: phone
 * number, client card or email. The constructor stores these identifiers in read-only properties.
 * Both the Next button and the entry's Completed event run ValidatePassword, which calls the
 * loyalty manager and then either shows an alert or replaces the app's main page. The Next button
 * is enabled only while the entry has text, and a Next click disables it until the attempt
 * finishes. The reset button opens the selection page in recovery mode.
 */
using GalvaFen.Core;
using GalvaFen.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationLoginPasswordPage : ContentPage
    {
        private string PhoneNumber { get; }
        private string ClientCard { get; }
        private string Email { get; }

        public AuthenticationLoginPasswordPage(string phoneNumber = null, string clientCard = null, string email = null)
        {
            this.PhoneNumber = phoneNumber;
            this.ClientCard = clientCard;
            this.Email = email;

            InitializeComponent();
        }

        private void ValidatePassword(string password)
        {
            try
            {
                // Stays false when every identifier is blank, so the error alert is shown. Each
                // non-blank identifier is tried in turn, and a later attempt's result replaces an
                // earlier one.
                bool logged = false;

                if (!string.IsNullOrWhiteSpace(this.PhoneNumber))
                {
                    logged = LoginWithPhoneNumber(password);
                }

                if (!string.IsNullOrWhiteSpace(this.ClientCard))
                {
                    logged = LoginWithClientCard(password);
                }

                if (!string.IsNullOrWhiteSpace(this.Email))
                {
                    logged = LoginWithEmail(password);
                }

                if (!logged)
                {
                    DisplayAlert("Login", AppResources.LoginError, "OK");
                }
                else
                {
                    // The switch of MainPage to RootPage is queued onto the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new RootPage(GoToNotification: false);
                    });
                }
            }
            catch (Exception exception)
            {
                ExceptionsHandler.HandleException(exception);
                DisplayAlert("Login", AppResources.LoginException, "OK");
            }

            // Runs after success, failure or a caught exception, undoing the disable done in
            // ButtonNextClickedEvent.
            ButtonNext.IsEnabled = true;
        }

        private bool LoginWithPhoneNumber(string password)
        {
            return ApplicationManager.Instance.LoyaltyManager.LoginWithPhone(this.PhoneNumber, password, null);
        }

        private bool LoginWithClientCard(string password)
        {
            return ApplicationManager.Instance.LoyaltyManager.Login(this.ClientCard, password);
        }

        private bool LoginWithEmail(string password)
        {
            return ApplicationManager.Instance.LoyaltyManager.LoginWithEmail(this.Email, password);
        }

        private void ResetPassword()
        {
            // Only the phone number and email are passed on; the client card is not.
            Navigation.PushAsync(new AuthenticationLoginSelectionPage(recoverMode: true, this.PhoneNumber, this.Email));
        }

        private void EntryPasswordTextChangedEvent(object sender, TextChangedEventArgs e)
        {
            ButtonNext.IsEnabled = !string.IsNullOrEmpty(e.NewTextValue);
        }

        private void EntryPasswordCompletedEvent(object sender, EventArgs e)
        {
            // Unlike the Next click path, this path does not disable the button before validating.
            ValidatePassword(EntryPassword.Text);
        }

        private void ButtonPasswordResetClickedEvent(object sender, EventArgs e)
        {
            ResetPassword();
        }

        private void ButtonNextClickedEvent(object sender, EventArgs e)
        {
            ButtonNext.IsEnabled = false;
            ValidatePassword(EntryPassword.Text);
        }
    }
}
