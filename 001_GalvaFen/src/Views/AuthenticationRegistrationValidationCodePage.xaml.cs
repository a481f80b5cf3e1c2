/*
 * Checks a registration code typed by the user against the expected code passed in at
 * construction, then opens the profile page with the phone number, email and country code on a
 * match, or shows an alert otherwise. Pressing Enter in the entry and tapping Next both run the
 * same check. Resend asks the loyalty manager again on a background task while a loading overlay
 * is shown, and it can replace the expected code.
 */
using GalvaFen.Core;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationRegistrationValidationCodePage : ContentPage
    {
        /// <summary>
        /// Settable because resend can swap in a new code; the contact values stay fixed after
        /// construction.
        /// </summary>
        private string ValidationCode { get; set; }
        private string PhoneNumber { get; }
        private string Email { get; }
        private string PhoneCode { get; }

        private void ValidateCode(string code)
        {
            // Exact ordinal match with no trimming, so " 1234" does not equal "1234".
            if (code != ValidationCode)
            {
                this.DisplayAlert(GalvaFen.Resources.AppResources.Registration, GalvaFen.Resources.AppResources.RegistrationErrorCodeValidation, "OK");
                return;
            }

            Navigation.PushAsync(new AuthenticationRegistrationProfilePage(PhoneNumber, Email, PhoneCode));
        }

        private void EntryValidationCodeTextChangedEvent(object sender, TextChangedEventArgs e)
        {
            // Next stays disabled while the entry is empty or only whitespace.
            ButtonNext.IsEnabled = !string.IsNullOrWhiteSpace(e.NewTextValue);
        }

        private void EntryValidationCodeCompletedEvent(object sender, EventArgs e)
        {
            ValidateCode(EntryValidationCode.Text);
        }

        private void ButtonNextClickedEvent(object sender, EventArgs e)
        {
            ValidateCode(EntryValidationCode.Text);
        }

        public AuthenticationRegistrationValidationCodePage(string validationCode, string phoneNumber = null, string email = null, string countryCode = null)
        {
            ValidationCode = validationCode;
            PhoneNumber = phoneNumber;
            Email = email;
            PhoneCode = countryCode;

            InitializeComponent();

            // With no phone number, the button offers an email resend instead of SMS.
            ButtonResend.Text = string.IsNullOrEmpty(phoneNumber) ? GalvaFen.Resources.AppResources.ResendEmail : GalvaFen.Resources.AppResources.ResendSMS;
        }

        private void ToggleLoading(bool ShowIt)
        {
            if (ShowIt)
            {
                this.LoadingView.Show();
            }
            else
            {
                this.LoadingView.Hide();
            }
        }

        private void ButtonResend_Clicked(object sender, System.EventArgs e)
        {
            // Starts true, so with neither phone nor email set the "already used" alert shows and
            // the code is kept.
            bool registeredUser = true;
            string validationCode = "";
            this.ToggleLoading(true);
            Task.Run(async () =>
            {
                // A pausa de 300 ms serve para ter o loading aberto para dar tempo ao servidor
                await Task.Delay(300);

                if (!string.IsNullOrEmpty(PhoneNumber))
                {
                    registeredUser = ApplicationManager.Instance.LoyaltyManager.UsersExist(PhoneNumber, out validationCode, PhoneCode);
                }

                // When both are set, the email lookup result overwrites the phone result.
                if (!string.IsNullOrEmpty(Email))
                {
                    registeredUser = ApplicationManager.Instance.LoyaltyManager.UsersExistEmail(Email, out validationCode);
                }

                if (registeredUser == true)
                {
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert(GalvaFen.Resources.AppResources.Registration, GalvaFen.Resources.AppResources.EmailRegistrationErrorUsed, "OK"));
                }
                else
                {
                    // Written from the background task; later checks read this new code.
                    this.ValidationCode = validationCode;
                }

                Device.BeginInvokeOnMainThread(() => this.ToggleLoading(false));
            });
        }
    }
}
