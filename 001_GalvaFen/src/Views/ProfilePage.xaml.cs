/*
 * Code-behind for a profile page whose buttons push detail pages onto the navigation stack, while
 * logout and account deletion replace the app's root page with a new navigation stack that starts
 * at the authentication landing page. Account deletion first asks for confirmation. It then runs
 * ForgetClient off the UI thread behind a loading overlay, and either logs out on success or shows
 * an error alert on failure.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalvaFen.Core;

namespace GalvaFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : ContentPage
	{
		async void RightForgotten()
		{
			// DisplayAlert returns false when the cancel (second) button is picked, and the method
			// then stops with nothing changed.
			bool shouldForgotten
				= await DisplayAlert
					(
						GalvaFen.Resources.AppResources.RightForgotten,
						GalvaFen.Resources.AppResources.RightForgottenQuestion,
						GalvaFen.Resources.AppResources.DeleteAccount,
						GalvaFen.Resources.AppResources.AcceptCancel
					);
			if (!shouldForgotten)
				return;

			// The background task sets this flag, and it is read only after the await, so Task.Run
			// has already finished writing it.
			bool forgotten = false;
			ToggleLoading(true);
			await Task.Run(() =>
			{
				forgotten = ApplicationManager.Instance.ForgetClient();
			});
			// The logout and the root-page swap change UI state, so they are queued to the main
			// thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (forgotten)
				{
					ApplicationManager.Instance.UserLogout();
					Application.Current.MainPage = new NavigationPage(new AuthenticationLandingPage());
				}
			});
			ToggleLoading(false);

			// On failure the overlay is already hidden, so the error alert appears over the normal
			// page.
			if (!forgotten)
			{
				await DisplayAlert("My Tavern Group", GalvaFen.Resources.AppResources.ForgotAccountError, "OK");
			}
		}

		public ProfilePage()
		{
			InitializeComponent();
		}

		void PersonalDataButtonClickedEvent(System.Object sender, System.EventArgs e)
		{
			Navigation.PushAsync(new ProfilePersonalInfoPage());
		}

		void RightForgottenButtonClickedEvent(System.Object sender, System.EventArgs e)
		{
			RightForgotten();
		}

		void BtnChangePassword_Clicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new ProfileChangePasswordPage());
		}

		void VoucherCodeButtonClickedEvent(System.Object sender, System.EventArgs e)
		{

		}

		void TutorialButtonClickedEvent(System.Object sender, System.EventArgs e)
		{

		}

		void PrivacyPolicyButtonClickedEvent(System.Object sender, System.EventArgs e)
		{
			Navigation.PushAsync(new ProfilePrivacyPolicyPage());
		}

		void UsageTermsButtonClickedEvent(System.Object sender, System.EventArgs e)
		{
			Navigation.PushAsync(new ProfileUsageTermsPage());
		}

		void GRPDButtonClickedEvent(System.Object sender, System.EventArgs e)
		{
			Navigation.PushAsync(new ProfileGRPDPage());
		}

		void LogoutButtonClickedEvent(System.Object sender, System.EventArgs e)
		{
			ApplicationManager.Instance.UserLogout();
			// Replacing MainPage drops the whole current navigation stack, so the back button
			// cannot return to the profile.
			Application.Current.MainPage = new NavigationPage(new AuthenticationLandingPage());
		}

		/// <summary>
		/// Shows or hides the LoadingView overlay.
		/// </summary>
		void ToggleLoading(bool ShowIt)
		{
			if (ShowIt)
			{
				LoadingView.Show();
			}
			else
			{
				LoadingView.Hide();
			}
		}
	}
}
