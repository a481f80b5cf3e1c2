/*
 * Handles a login screen's phone-number step, where the user picks a dial code from an action
 * sheet, types a number, and continues by tapping Next or completing the entry. Both continue
 * paths run ValidatePhoneNumber with errors shown and then branch on RecoverMode. In normal mode
 * they open the password page. In recover mode they ask for confirmation, call
 * UserResetPasswordSmsForCard with the number and dial code, and then swap the whole app to a
 * fresh landing page.
 */
using GalvaFen.Core;
using GalvaFen.Resources;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using IxroVex.Unified;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationLoginPhoneNumberPage : ContentPage
    {
        private bool RecoverMode { get; }
        private string PhoneNumber { get; }

        /// <summary>
        /// Keeps ButtonNext enabled only while the text is non-blank. With showError false it
        /// returns true without checking anything else. With showError true it alerts and returns
        /// false on blank input, on text failing IsDigits, or, for the +351 code only, on a length
        /// other than 9 (for example, eight digits with +351 is rejected).
        /// </summary>
        private bool ValidatePhoneNumber(string phoneNumber, bool showError = false, string phoneCode = null)
        {
            ButtonNext.IsEnabled = !string.IsNullOrWhiteSpace(phoneNumber);
            if (!showError)
                return true;
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                DisplayAlert(AppResources.Registration, AppResources.PhoneRegistrationErrorEmpty, "OK");
                return false;
            }

            if (!phoneNumber.IsDigits())
            {
                DisplayAlert(AppResources.Registration, AppResources.PhoneValidationError, "OK");
                return false;
            }
            if (!string.IsNullOrEmpty(phoneCode) && phoneCode == "+351" && phoneNumber.Length != 9)
            {
                DisplayAlert(AppResources.Registration,  AppResources.PhoneValidationError, "OK");
                return false;
            }
            
            return true;
        }

        async void ButtonDialCodeClickedEvent(object sender, EventArgs e)
        {
            string cancelText = "Cancelar";
            // Entries read "Value (Key)" and are sorted as strings, so the order follows the first
            // character of Value.
            string result = await DisplayActionSheet(AppResources.Indicative,
                cancelText,
                null,
                UnifiedUtils.DialCodes.Select(q => q.Value + " (" + q.Key + ")").OrderBy(q => q).ToArray());
            if (result == null || result == cancelText)
                return;
            // Takes the first "+digits" run from the chosen entry, so "+351" becomes the
            // indicative label text.
            string phoneCode = Regex.Match(result, @"(\+\d+)").Value;
            LabelPhoneNumberIndicative.Text = phoneCode;
            // The image file name drops the leading plus, so "+351" loads "f_351".
            ImagePhoneNumberIndicative.Source = ImageSource.FromFile("f_" + phoneCode.Substring(1));
        }

        void EntryPhoneNumberTextChangedEvent(object sender, TextChangedEventArgs e)
        {
            // Only toggles the Next button here and shows no alert while the user is typing.
            ValidatePhoneNumber(e.NewTextValue, false, LabelPhoneNumberIndicative.Text);
        }

        void ButtonNextClickedEvent(object sender, EventArgs e)
        {
            if (ValidatePhoneNumber(EntryPhoneNumber.Text, true, LabelPhoneNumberIndicative.Text))
            {
                if (!RecoverMode)
                {
                    Navigation.PushAsync(new AuthenticationLoginPasswordPage(EntryPhoneNumber.Text));
                }
                else
                {
                    ResetPhonePassword(EntryPhoneNumber.Text, LabelPhoneNumberIndicative.Text);
                }
            }
        }

        public AuthenticationLoginPhoneNumberPage(bool recoverMode = false, string phoneNumber = null)
        {
            RecoverMode = recoverMode;
            PhoneNumber = phoneNumber;
            // Must run before EntryPhoneNumber is touched, since it creates the XAML controls.
            InitializeComponent();

            if (!string.IsNullOrEmpty(PhoneNumber))
            {
                this.EntryPhoneNumber.Text = PhoneNumber;
            }

        }

        private void EntryPhoneNumber_Completed(object sender, EventArgs e)
        {
            if (ValidatePhoneNumber(EntryPhoneNumber.Text, true, LabelPhoneNumberIndicative.Text))
            {
                if (!RecoverMode)
                {
                    Navigation.PushAsync(new AuthenticationLoginPasswordPage(EntryPhoneNumber.Text));
                }
                else
                {
                    ResetPhonePassword(EntryPhoneNumber.Text, LabelPhoneNumberIndicative.Text);
                }
            }
        }

        async void ResetPhonePassword(string PhoneNumber, string PhoneCode)
        {
            string acceptText = AppResources.AcceptYes;
            string cancelText = AppResources.AcceptNo;
            string question = String.Format(AppResources.QuestionResetPhone, PhoneNumber);

            if (await DisplayAlert(AppResources.Authentication, question,
                acceptText, cancelText))
            {
                // Passes the number and dial code separately, taken from the entry and the
                // indicative label.
                bool resetPassword = ApplicationManager.Instance.LoyaltyManager.UserResetPasswordSmsForCard(PhoneNumber, PhoneCode);
                string message = resetPassword ?
                    String.Format(AppResources.ResetPhoneOK, PhoneNumber)
                    : AppResources.ResetEmailError;
                await DisplayAlert(AppResources.Authentication, message, "OK");
                Navigation.NavigationStack.ToList().Clear();

                // Builds a new NavigationPage rooted at the landing page, which replaces MainPage
                // on the main thread so the app returns to landing after the reset attempt.
                NavigationPage navigation = new NavigationPage(new AuthenticationLandingPage());
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = navigation;
                });
            }
        }
    }
}
