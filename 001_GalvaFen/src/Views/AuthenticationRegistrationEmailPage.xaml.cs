/*
 * Runs one registration step: it reads an email from the entry, checks that it is filled in,
 * well-formed and not already used, and then opens the code-validation page. Pressing Next or
 * finishing the entry runs the same check.
 */
using GalvaFen.Core;
using GalvaFen.Resources;
using RestaurantApp;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationRegistrationEmailPage : ContentPage
    {
        /// <summary>
        /// Checks run in order and stop at the first failure, which shows an alert.
        /// </summary>
        void ValidateEmail(string email)
        {
            if (String.IsNullOrWhiteSpace(email))
            {
                DisplayAlert(AppResources.Registration, AppResources.EmailRegistrationErrorEmpty, "OK");
                return;
            }
            if (!IxroVex.Unified.UnifiedUtils.ValidateEmailSimple(email))
            {
                DisplayAlert(AppResources.Registration, AppResources.EmailRegistrationErrorInvalid, "OK");
                return;
            }
            if (ApplicationManager.Instance.LoyaltyManager.UsersExistEmail(email, out string result))
            {
                DisplayAlert(AppResources.Registration, AppResources.EmailRegistrationErrorUsed, "OK");
                return;
            }
            // The out value from the used-email lookup is passed on as the page's first argument.
            Navigation.PushAsync(new AuthenticationRegistrationValidationCodePage(result, null, email, null));
        }

        void EntryEmailTextChangedEvent(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text keeps Next disabled.
            ButtonNext.IsEnabled = !String.IsNullOrWhiteSpace(e.NewTextValue);
        }

        /// <summary>
        /// Completed can fire with blank text, so the empty check is still needed here.
        /// </summary>
        void EntryEmailCompletedEvent(object sender, EventArgs e)
        {
            ValidateEmail(EntryEmail.Text);
        }

        void ButtonNextClickedEvent(object sender, EventArgs e)
        {
            ValidateEmail(EntryEmail.Text);
        }
        
        public AuthenticationRegistrationEmailPage()
        {
            InitializeComponent();
        }
    }
}
