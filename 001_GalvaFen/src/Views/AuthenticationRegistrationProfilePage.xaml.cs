/*
 * Collects a new user's profile on a registration page, checks it, and hands a filled user object
 * to the terms-and-conditions page. The constructor queues the gender and birth-date picker items
 * onto the main thread, then prefills and locks the phone and email fields when values are passed
 * in. Finishing an entry re-evaluates whether the Next button is enabled. The click handler turns
 * the picker selections into numbers and calls ValidateProfile, which reports every field error in
 * one alert, then rejects an email or phone already tied to a loyalty card, and only then
 * navigates. The dial-code handler sets the indicative label and flag image that validation and
 * the user object both read.
 */
using GalvaFen.Extensions;
using GalvaFen.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IxroVex.Unified;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationRegistrationProfilePage : ContentPage
    {
        public DateTime? MyDate { get; set; }

        void ValidateProfile(
            string name,
            string email,
            int bDay,
            int bMonth,
            int bYear,
            string phoneNumber,
            string city,
            string postalCode,
            string taxNumber,
            int gender,
            string password,
            string passwordConfirmation,
            string phoneCode)
        {
            // Errors are gathered rather than returned early, so all failing fields are named
            // together in a single alert.
            List<string> errorList = new List<string>();

            // Name
            if (string.IsNullOrWhiteSpace(name))
            {
                errorList.Add(AppResources.ProfileName);
            }

            DateTime? birthDate = null;
            // An unpicked picker parses to 0, so the birth date is optional and stays null unless
            // all three parts are set.
            if (bDay > 0 && bMonth > 0 && bYear > 0)
            {
                try
                {
                    // Impossible combinations throw, for example day 31 with month 2, and the
                    // catch turns that into a validation message.
                    birthDate = new DateTime(bYear, bMonth, bDay);
                }
                catch
                {
                    errorList.Add(AppResources.PageProfileMessageErro7);
                }
            }

            // Email
            if (!UnifiedUtils.ValidateEmailSimple(email))
            {
                errorList.Add(AppResources.ProfileEmail);
            }
            // Phone Number
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                errorList.Add(AppResources.ProfilePhone);
            }
            // The digit check is guarded by the non-blank test, so a blank number is reported only
            // once.
            if (!string.IsNullOrWhiteSpace(phoneNumber) && !Core.CoreUtils.IsDigits(phoneNumber))
            {
                errorList.Add(AppResources.ProfilePhone);
            }
            // The length rule applies only when the dial code is exactly "+351": an 8-digit number
            // such as "91234567" is rejected.
            if (!string.IsNullOrWhiteSpace(phoneNumber) && !string.IsNullOrEmpty(phoneCode) && phoneCode == "+351" && phoneNumber.Length != 9)
            {
                errorList.Add(AppResources.ProfilePhone);
            }

            // Password
            if (string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(passwordConfirmation) || password != passwordConfirmation)
            {
                errorList.Add("Password");
            }

            if (errorList.Any())
            {
                // Joins the collected labels, for example "Name, Password", into the formatted
                // message, then returns so no lookup or navigation happens.
                DisplayAlert(AppResources.Registration, string.Format(AppResources.RegistrationErrorValidation, string.Join(", ", errorList)), "OK");
                return;
            }

            // These lookups run only after local validation passes; a non-empty card means the
            // email is already registered.
            var cardForEmail = Core.ApplicationManager.Instance.LoyaltyManager.GetCardForEmail(email);
            if (!string.IsNullOrEmpty(cardForEmail))
            {
                DisplayAlert(AppResources.Registration, AppResources.EmailRegistrationErrorUsed, "OK");
                return;
            }

            var cardForPhone = Core.ApplicationManager.Instance.LoyaltyManager.GetCardForPhone(phoneNumber, phoneCode);
            if (!string.IsNullOrEmpty(cardForPhone))
            {
                DisplayAlert(AppResources.Registration, AppResources.PhoneRegistrationErrorUsed, "OK");
                return;
            }

            // 'user' object to merge into new screen
            RestaurantApp.Model.UserLoginRegister user = new RestaurantApp.Model.UserLoginRegister
            {
                Name = name,
                Email = email,
                Password = password,
                ZipCode = postalCode,
                City = city,
                TaxID = taxNumber,
                Birthdate = birthDate,
                Username = phoneNumber,
                PhoneNumber = phoneNumber,
                LoyaltyCard = phoneNumber
            };
            // The index follows the order in SetGenderPicker (female, male, other); SelectedIndex
            // is -1 with nothing picked, which falls to the default and leaves Sex null.
            switch (gender)
            {
                //0f
                case 0: user.Sex = "F"; break;
                //1m
                case 1: user.Sex = "M"; break;
                case 2: user.Sex = "U"; break;
                default: user.Sex = null; break;
            }
            // Reads the label directly; the country code is stored only when it is set and is
            // neither "+351" nor "351", otherwise it is left unset.
            if (!string.IsNullOrEmpty(LabelPhoneNumberIndicative.Text) && LabelPhoneNumberIndicative.Text != "+351" && LabelPhoneNumberIndicative.Text != "351")
            {
                user.PhoneCountryCode = LabelPhoneNumberIndicative.Text;
            }
            
            // PushAsync is not awaited, so the method returns before the navigation completes.
            Navigation.PushAsync(new AuthenticationRegistrationTermsAndConditionsPage(user));
        }

        void EntryCompletedEvent(System.Object sender, System.EventArgs e)
        {
            // Only name, email, phone and both passwords are required here; city, postal code, tax
            // number, birth date and gender stay optional.
            ButtonNext.IsEnabled = (!string.IsNullOrWhiteSpace(EntryName.Text) && !string.IsNullOrWhiteSpace(EntryEmail.Text) && !string.IsNullOrWhiteSpace(EntryPhoneNumber.Text) && !string.IsNullOrWhiteSpace(EntryPassword.Text) && !string.IsNullOrWhiteSpace(EntryPasswordConfirmation.Text));
        }

        void ButtonLoginClickedEvent(System.Object sender, System.EventArgs e)
        {
            // A null selection fails TryParse and yields 0, which ValidateProfile reads as no
            // birth date.
            int.TryParse((string)PickerBirthDD.SelectedItem, out int bDay);
            int.TryParse((string)PickerBirthMM.SelectedItem, out int bMonth);
            int.TryParse((string)PickerBirthYY.SelectedItem, out int bYear);
            ValidateProfile(
                EntryName.Text,
                EntryEmail.Text,
                bDay,
                bMonth,
                bYear,
                EntryPhoneNumber.Text,
                EntryCity.Text,
                EntryPostalCode.Text,
                EntryTaxNumber.Text,
                EntryGender.SelectedIndex,
                EntryPassword.Text,
                EntryPasswordConfirmation.Text,
                LabelPhoneNumberIndicative.Text);
        }
        async void ButtonDialCodeClickedEvent(System.Object sender, System.EventArgs e)
        {
            string CANCEL = "Cancelar";

            // Each option is shown as "Value (Key)" and the list is sorted alphabetically; a
            // dismissed sheet returns null.
            string pressedButton = await DisplayActionSheet(AppResources.Indicative, CANCEL, null, UnifiedUtils.DialCodes.Select(q => q.Value + " (" + q.Key + ")").OrderBy(q => q).ToArray());

            if (pressedButton == null || pressedButton == CANCEL)
            {
                return;
            }

            // Takes the first "+" followed by digits, so an option containing "(+44)" gives "+44"
            // and the flag file "f_44".
            string dialCode = Regex.Match(pressedButton, @"(\+\d+)").Value;
            LabelPhoneNumberIndicative.Text = dialCode;
            ImagePhoneNumberIndicative.Source = ImageSource.FromFile("f_" + dialCode.Substring(1));
        }
        void SetGenderPicker()
        {
            // The additions are queued, so they may run after the constructor has returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Gender
                EntryGender.Items.Add(AppResources.GenderFemale);
                EntryGender.Items.Add(AppResources.GenderMale);
                EntryGender.Items.Add(AppResources.GenderOther);
            });
        }
        void BirthPickers()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var fromYear = DateTime.Now.Year;
                var toYear = fromYear - 100;
                int i;
                for (i = 1; i < 32; i++)
                {
                    // "D2" pads the values to "01"…"31"; every month gets 31 days, and invalid
                    // dates are caught later in ValidateProfile.
                    PickerBirthDD.Items.Add(i.ToString("D2"));
                }
                for (i = 1; i < 13; i++)
                {
                    PickerBirthMM.Items.Add(i.ToString("D2"));
                }

                i = fromYear;
                // The post-decrement skips the current year: for year Y the list runs from Y-1
                // down to Y-100, 100 entries, newest first.
                while (i-- > toYear)
                {
                    PickerBirthYY.Items.Add(i.ToString());
                }
            });
        }
        public AuthenticationRegistrationProfilePage(string phoneNumber = null, string email = null, string phoneCode = null)
        {
            InitializeComponent();
            SetGenderPicker();
            BirthPickers();

            if (!string.IsNullOrWhiteSpace(phoneNumber))
            {
                EntryPhoneNumber.Text = phoneNumber;
                // A number passed in is locked together with the dial-code button, so the number
                // and its code cannot be changed here.
                EntryPhoneNumber.IsEnabled = false;
                ButtonDialCode.IsEnabled = false;
            }
            if (!string.IsNullOrWhiteSpace(email))
            {
                EntryEmail.Text = email;
                EntryEmail.IsEnabled = false;
            }
            if (!string.IsNullOrEmpty(phoneCode))
            {
                LabelPhoneNumberIndicative.Text = phoneCode;
                // Drops the first character, so the code is expected to start with "+", as the
                // dial-code handler produces.
                ImagePhoneNumberIndicative.Source = ImageSource.FromFile("f_" + phoneCode.Substring(1));
            }

            // Binding to the page itself lets the XAML reach page properties such as MyDate.
            BindingContext = this;
        }
    }
}
