/*
 * Lets the user change their password. The click handler checks that all three entries are filled
 * and that the new password matches the confirmation. It then shows a loading view and calls the
 * loyalty manager's password change on a background thread. Each result maps to a localized alert,
 * the entries are cleared either way, and on success the page is popped from navigation.
 */
using GalvaFen.Core;
using GalvaFen.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RestaurantApp;

namespace GalvaFen.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileChangePasswordPage : ContentPage
	{
		public ProfileChangePasswordPage()
		{
			InitializeComponent();
		}

        private async void BtnChangePassword_Clicked(object sender, EventArgs e)
        {
            var OldPass = EntryOldPass.Text;
            var NewPass = EntryNewPass.Text;
            var Confirm = EntryConfirm.Text;

            if (string.IsNullOrWhiteSpace(OldPass) || string.IsNullOrWhiteSpace(NewPass) || string.IsNullOrWhiteSpace(Confirm))
            {
                await DisplayAlert(AppResources.PageChangePasswordAlert, AppResources.PageChangePasswordErrorMessage1, "OK");
                return;
            }
            // This is an ordinal string comparison, and a mismatch returns before the loyalty
            // manager is ever called.
            if (NewPass != Confirm)
            {
                await DisplayAlert(AppResources.PageChangePasswordAlert, AppResources.PageChangePasswordErrorMessage5, "OK");
                return;
            }

            ToggleLoading(true);

            // The call runs off the UI thread through Task.Run, so the loading view stays
            // responsive while waiting.
            var retValue = await ChangePassword(OldPass, NewPass);

            if (retValue != Loyalty.ChangePasswordResult.Ok)
            {
                // For any result other than Error or WrongOld, msg stays empty and the alert shows
                // no message text.
                var msg = "";
                if (retValue == Loyalty.ChangePasswordResult.Error)
                {
                    msg = AppResources.PageChangePasswordErrorMessage2;
                }
                else if (retValue == Loyalty.ChangePasswordResult.WrongOld)
                {
                    msg = AppResources.PageChangePasswordErrorMessage3;
                }

                ToggleLoading(false);
                await DisplayAlert(AppResources.PageChangePasswordAlert, msg, "OK");
                EntryOldPass.Text = "";
                EntryNewPass.Text = "";
                EntryConfirm.Text = "";
            }
            else
            {
                EntryOldPass.Text = "";
                EntryNewPass.Text = "";
                EntryConfirm.Text = "";
                ToggleLoading(false);
                await DisplayAlert(AppResources.PageChangePasswordAlert, AppResources.PageChangePasswordErrorMessage4, "OK");
                // The page is popped only after the user dismisses the success alert, because that
                // is when DisplayAlert's task completes.
                await Navigation.PopAsync();
            }
        }

        Task<Loyalty.ChangePasswordResult> ChangePassword(string oldpass, string newpass)
        {
            return Task.Run(() =>
            {
                // If LoyaltyManager is null, retVal is null and .Value throws
                // InvalidOperationException, which is rethrown at the await in the click handler.
                var retVal = ApplicationManager.Instance.LoyaltyManager?.ChangePassword(oldpass, newpass);
                return retVal.Value;
            });
        }

        void ToggleLoading(bool ShowIt)
        {
            if (ShowIt)
                LoadingView.Show();
            else
                LoadingView.Hide();
        }
    }
}
