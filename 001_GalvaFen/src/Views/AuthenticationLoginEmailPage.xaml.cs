/*
 * Collects an email address and either opens the password page with it or, in recover mode, offers
 * to send a password-reset email. Text changes enable Next only for non-blank input, and both Next
 * and the entry's Completed event lead to NavigateToPassword, which branches on the mode. After a
 * reset attempt the app restarts at a fresh landing page.
 */
using System;
using GalvaFen.Core;
using GalvaFen.Resources;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationLoginEmailPage : ContentPage
    {
        bool RecoverMode { get; }
        private string Email { get; }
        
        public AuthenticationLoginEmailPage(bool recoverMode = false, string email = null)
        {
            RecoverMode = recoverMode;
            Email = email;
            // Named controls such as EntryEmail exist only after this call, so the prefill must
            // come after it.
            InitializeComponent();
            if (!string.IsNullOrEmpty(Email))
            {
                EntryEmail.Text = Email;
            }
        }

        void ValidateEmail(string email)
        {
            // Only blank input is rejected: "  " disables Next, while "a" enables it, with no
            // format check.
            ButtonNext.IsEnabled = !string.IsNullOrWhiteSpace(email);
        }

        void NavigateToPassword()
        {
            if (!RecoverMode)
            {
                Navigation.PushAsync(new AuthenticationLoginPasswordPage(null, null, EntryEmail.Text));
                return;
            }

            ResetEmailPassword(EntryEmail.Text);
        }
        
        async void ResetEmailPassword(string email)
        {
            var accept = AppResources.AcceptYes;
            var cancel = AppResources.AcceptNo;
            var result = await DisplayAlert(AppResources.Authentication, AppResources.QuestionResetEmail + "\n" + email + "?", accept, cancel);
            // Declining leaves the user on this page with nothing sent.
            if (result)
            {
                var reset = ApplicationManager.Instance.LoyaltyManager.UserResetPasswordEmail(email);
                // Success or failure only changes the message, and both outcomes reset to the
                // landing page.
                var message = reset
                    ? AppResources.ResetEmailOK + "\n" + email + "\n."
                    : AppResources.ResetEmailError;
                await DisplayAlert(AppResources.Authentication, message, "OK");
                Navigation.NavigationStack.ToList().Clear();
                var page = new NavigationPage(new AuthenticationLandingPage());
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = page;
                });
            }
        }

        void EntryEmailTextChangedEvent(object sender, TextChangedEventArgs e)
        {
            ValidateEmail(e.NewTextValue);
        }

        void EntryEmailCompletedEvent(object sender, System.EventArgs e)
        {
            // Pressing return on the keyboard is ignored while Next is disabled, so blank input
            // never navigates.
            if (!ButtonNext.IsEnabled)
            {
                return;
            }
            NavigateToPassword();
        }

        void ButtonNextClickedEvent(object sender, System.EventArgs e)
        {
            NavigateToPassword();
        }
    }
}
