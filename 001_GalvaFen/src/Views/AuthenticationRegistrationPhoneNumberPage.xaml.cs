/*
 * Collects a phone number and dial code for registration, then opens the validation-code page.
 * Pressing Next or completing the entry both run the same validation on the entry text and the
 * dial-code label. Validation alerts on a blank number, on one that fails the digit check, or on a
 * +351 number that is not nine digits. It then asks the loyalty manager whether users exist for
 * the number. The dial-code picker updates the label and the flag image.
 */
namespace GalvaFen.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Text.RegularExpressions;
    using IxroVex.Unified;
    using RestaurantApp;
    using GalvaFen.Core;
    using Resources;
    using System.Linq;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationRegistrationPhoneNumberPage : ContentPage {
        /// <summary>
        /// Each failed check shows one alert and returns, so only the first failure is reported,
        /// and navigation happens only after every check passes.
        /// </summary>
        private void ValidatePhoneNumber(string phoneNumber, string phoneCode = null) {
            if (string.IsNullOrWhiteSpace(phoneNumber)) {
                DisplayAlert(AppResources.Registration, AppResources.PhoneRegistrationErrorEmpty, "OK");
                return;
            }

            if (!phoneNumber.IsDigits()) {
                DisplayAlert(AppResources.Registration, AppResources.PhoneValidationError, "OK");
                return;
            }

            // Length is enforced only for +351, where nine digits are required; "91234567" with
            // "+351" has eight and is rejected, while other or missing codes skip this check.
            if (!string.IsNullOrEmpty(phoneCode)) {
                if(phoneCode == "+351") {
                    if(phoneNumber.Length != 9) {
                        DisplayAlert(AppResources.Registration, AppResources.PhoneValidationError, "OK");
                        return;
                    }
                }
            }

            string tag;
            // The tag filled by UsersExist reaches the next page only when no existing user is
            // reported.
            if(ApplicationManager.Instance.LoyaltyManager.UsersExist(phoneNumber, out tag, phoneCode)) {
                DisplayAlert(AppResources.Registration, AppResources.PhoneRegistrationErrorUsed, "OK");
                return;
            }

            Navigation.PushAsync(new AuthenticationRegistrationValidationCodePage(tag, phoneNumber, countryCode: phoneCode));
        }

        async void ButtonDialCodeClickedEvent(object sender, EventArgs e) {
            string cancelText = AppResources.AcceptCancel;
            string action = await DisplayActionSheet(AppResources.Indicative, cancelText, null,
                IxroVex.Unified.UnifiedUtils.DialCodes.Select(q => q.Value + " (" + q.Key + ")")
                    .OrderBy(q => q).ToArray());

            // The sheet gives null when dismissed without a choice; the code and flag are kept.
            if (action == null || action == cancelText)
                return;

            // Takes the first plus-and-digits run from the chosen entry, so "Portugal (+351)"
            // gives "+351", and dropping the plus names the flag file "f_351".
            string dialCode = Regex.Match(action, @"(\+\d+)").Value;
            LabelPhoneNumberIndicative.Text = dialCode;
            ImagePhoneNumberIndicative.Source = ImageSource.FromFile($"f_{dialCode.Substring(1)}");
        }
        void EntryPhoneNumberTextChangedEvent(object sender, TextChangedEventArgs e) {
            // This only checks for non-blank text; full validation waits for Next or completion.
            ButtonNext.IsEnabled = !string.IsNullOrWhiteSpace(e.NewTextValue);
        }
        void EntryPhoneNumberCompletedEvent(object sender, EventArgs e) {
            ValidatePhoneNumber(EntryPhoneNumber.Text, LabelPhoneNumberIndicative.Text);
        }
        void ButtonNextClickedEvent(object sender, EventArgs e) {
            ValidatePhoneNumber(EntryPhoneNumber.Text, LabelPhoneNumberIndicative.Text);
        }

        public AuthenticationRegistrationPhoneNumberPage() {
            InitializeComponent();
        }
    }
}
