using GalvaFen.Core;
using GalvaFen.Models;
using GalvaFen.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationRegistrationTermsAndConditionsPage : ContentPage
    {
        private RestaurantApp.Model.UserLoginRegister User { get; }

        public AuthenticationRegistrationTermsAndConditionsPage(RestaurantApp.Model.UserLoginRegister user)
        {
            User = user;
            InitializeComponent();
        }

        private async void LoadItem()
        {
            var usageTerms = await LegalContentModel.GetLegalContentModelAsync(LegalContentModel.LegalEnum.UsageTerms);
            // LoadItem runs on a pool thread, so the WebView is set on the main thread.
            Device.BeginInvokeOnMainThread(() => { LabelContent.Source = new HtmlWebViewSource { Html = usageTerms?.Content }; });
        }

        /// <summary>
        /// Creates the app user and the loyalty card from the profile (Manager.UserRegister, as the
        /// profile page sets LoyaltyCard), then signs in with the new phone and password as the
        /// phone login does.
        /// </summary>
        private bool Register()
        {
            try
            {
                var manager = ApplicationManager.Instance;
                if (manager.UserRegister(User) != RestaurantApp.Model.UserLogin.UserRegisterResult.OK)
                    return false;

                return manager.LoyaltyManager.LoginWithPhone(User.PhoneNumber, User.Password, User.PhoneCountryCode);
            }
            catch (Exception exception)
            {
                ExceptionsHandler.HandleException(exception);
                return false;
            }
        }

        private async void ButtonConfirmClickedEvent(object sender, EventArgs e)
        {
            ButtonConfirm.IsEnabled = false;
            User.AcceptPrivacyPolicy = CheckBoxPrivacyPolicy.IsChecked;
            User.AcceptMarketingCommunication = CheckBoxMarketing.IsChecked;

            ToggleLoading(true);
            bool registered = await Task.Run(Register);
            ToggleLoading(false);

            if (!registered)
            {
                await DisplayAlert(AppResources.Registration, AppResources.RegistrationError, "OK");
                ButtonConfirm.IsEnabled = true;
                return;
            }

            // Replaces the whole navigation stack with the main screen, so Back cannot return to
            // the registration pages.
            Application.Current.MainPage = new RootPage(GoToNotification: false);
        }

        private void ToggleLoading(bool ShowIt)
        {
            if (ShowIt)
                LoadingView.Show();
            else
                LoadingView.Hide();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Task.Run(LoadItem);
        }
    }
}
