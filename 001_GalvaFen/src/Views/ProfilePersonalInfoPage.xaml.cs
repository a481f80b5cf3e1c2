/*
 * Shows and edits the user's loyalty-card profile on a Xamarin.Forms page. The constructor queues
 * main-thread work that fills the gender and birth-date pickers. Each time the page appears,
 * LoadContent fetches the card on a background task and passes it back to the main thread to fill
 * the fields, or shows an alert and leaves the page if nothing comes back. Saving validates the
 * form and builds a LoyaltyClient from the fields, then SaveProfile copies the edited fields onto
 * a freshly fetched card and sends it back. ToggleLoading shows the loading view while the fetch
 * or the save is running.
 */
using System;
using GalvaFen.Resources;
using GalvaFen.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RestaurantApp;
using RestaurantApp.Model.Loyalty;
using System.Linq;
using System.Threading.Tasks;

namespace GalvaFen.Views
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePersonalInfoPage : ContentPage
    {
        private void LoadContent()
        {
            ToggleLoading(true);
            // The fetch runs off the UI thread, and its result is returned through
            // BeginInvokeOnMainThread so that the controls are only touched on the main thread.
            Task.Run(async () =>
            {
                await Task.Delay(300);
                // A missing LoyaltyManager also yields null, which ApplyContent handles like a
                // failed fetch.
                var profile = ApplicationManager.Instance.LoyaltyManager?.GetCardInfo();

                Device.BeginInvokeOnMainThread(() =>
                {
                    ToggleLoading(false);
                    ApplyContent(profile);
                });
            });
        }

        private void ApplyContent(LoyaltyClient profile)
        {
            // With no profile the page shows an alert and pops itself, leaving every field
            // untouched.
            if (profile == null)
            {
                DisplayAlert(AppResources.PageProfileMessageTitle, AppResources.PageProfileMessageErro1, "OK");
                Navigation.PopAsync();
                return;
            }

            EntryName.Text = profile.Nome;

            // Picker items are text such as "05", so each item is parsed back to an int before
            // comparing. If no item matches, for example a birth year outside the listed range,
            // that picker keeps its current selection.
            if (profile.Dn.HasValue)
            {
                for (int x = 0; x < PickerBirthDD.Items.Count(); x++)
                {
                    if (Int32.Parse(PickerBirthDD.Items[x]) == profile.Dn.Value.Day)
                    {
                        PickerBirthDD.SelectedIndex = x;
                        break;
                    }
                }

                for (int x = 0; x < PickerBirthMM.Items.Count(); x++)
                {
                    if (Int32.Parse(PickerBirthMM.Items[x]) == profile.Dn.Value.Month)
                    {
                        PickerBirthMM.SelectedIndex = x;
                        break;
                    }
                }

                for (int x = 0; x < PickerBirthYY.Items.Count(); x++)
                {
                    if (Int32.Parse(PickerBirthYY.Items[x]) == profile.Dn.Value.Year)
                    {
                        PickerBirthYY.SelectedIndex = x;
                        break;
                    }
                }
            }

            EntryEmail.Text = profile.Email;
            EntryPostalCode.Text = profile.CP;
            EntryCity.Text = profile.Localidade;
            EntryPhoneNumber.Text = profile.Telemovel;
            // A stored tax number of "0" is shown as an empty field, and SaveProfile turns an
            // empty field back into "0".
            EntryTaxNumber.Text = profile.Contribuinte == "0" ? "" : profile.Contribuinte;

            // Any other code, including null, leaves the gender picker as it is.
            switch (profile.Sexo)
            {
                case "F":
                    EntryGender.SelectedIndex = 0;
                    break;
                case "M":
                    EntryGender.SelectedIndex = 1;
                    break;
                case "U":
                    EntryGender.SelectedIndex = 2;
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to this page fetches the card again.
            LoadContent();
        }

        public ProfilePersonalInfoPage()
        {
            InitializeComponent();

            // Both helpers only queue work on the main thread, so the items are added after the
            // constructor returns.
            SetGenderPicker();

            BirthPickers();
        }

        private async void BtnSaveProfile_Clicked(object sender, EventArgs e)
        {
            var ValidationMessage = ValidateData();

            // TryParse gives 0 when nothing is selected, because SelectedItem is null, so a partly
            // chosen date fails the check below and is saved as null.
            Int32.TryParse((string)PickerBirthDD.SelectedItem, out int BirthDay);

            Int32.TryParse((string)PickerBirthMM.SelectedItem, out int BirthMonth);

            Int32.TryParse((string)PickerBirthYY.SelectedItem, out int BirthYear);

            DateTime? UserBirth = null;

            // A date such as 31/02 passes the > 0 test but makes the DateTime constructor throw.
            // UserBirth stays null in that case, and ValidateData rejects the same input, so that
            // null is never saved.
            if (BirthDay > 0 && BirthMonth > 0 && BirthYear > 0)
            {
                try
                {
                    UserBirth = new DateTime(BirthYear, BirthMonth, BirthDay);
                }
                catch { UserBirth = null; }
            }

            if (string.IsNullOrEmpty(ValidationMessage))
            {
                var NewProfile = new LoyaltyClient
                {
                    Nome = EntryName.Text,
                    Dn = UserBirth,
                    Email = EntryEmail.Text,
                    CP = EntryPostalCode.Text,
                    Localidade = EntryCity.Text,
                    Telemovel = EntryPhoneNumber.Text,
                    Contribuinte = EntryTaxNumber.Text
                };

                // SelectedIndex is -1 when nothing is chosen, which falls to default and sends a
                // null gender.
                switch (EntryGender.SelectedIndex)
                {
                    case 0:
                        NewProfile.Sexo = "F";
                        break;
                    case 1:
                        NewProfile.Sexo = "M";
                        break;
                    case 2:
                        NewProfile.Sexo = "U";
                        break;
                    default:
                        NewProfile.Sexo = null;
                        break;
                }

                ToggleLoading(true);
                var isSaved = await SaveProfile(NewProfile);

                // The loading view is hidden in both branches before the alert, so it never covers
                // the message.
                if (isSaved)
                {
                    ToggleLoading(false);
                    await DisplayAlert(AppResources.PageProfileMessageTitle, AppResources.PageProfileMessageErro2, "OK");
                    await Navigation.PopAsync();
                }
                else
                {
                    ToggleLoading(false);
                    await DisplayAlert(AppResources.PageProfileMessageTitle, AppResources.PageProfileMessageErro3, "OK");
                }
            }
            else
            {
                await DisplayAlert("Erro", ValidationMessage, "OK");
            }
        }

        private void SetGenderPicker()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                EntryGender.Items.Add(AppResources.GenderFemale);
                EntryGender.Items.Add(AppResources.GenderMale);
                EntryGender.Items.Add(AppResources.GenderOther);
            });
        }

        private void BirthPickers()
        {
            //This is done to increase speed on page opening
            Device.BeginInvokeOnMainThread(() =>
            {
                int Year_Up = DateTime.Now.Year;
                // The year list spans 100 years back from the current year.
                int Year_Down = Year_Up - 100;

                // Every month gets days 1 to 31, so impossible days are caught by the DateTime
                // checks at save time.
                for (int x = 1; x < 32; x++)
                {
                    PickerBirthDD.Items.Add(x.ToString("D2"));
                }

                for (int x = 1; x < 13; x++)
                {
                    PickerBirthMM.Items.Add(x.ToString("D2"));
                }

                int year = Year_Up;
                // The post-decrement compares the old value but adds the decremented one. If the
                // current year is Y, the items run from Y-1 down to Y-100, which is 100 entries
                // and leaves out Y itself.
                while (year-- > Year_Down)
                {
                    PickerBirthYY.Items.Add(year.ToString());
                }
            });
        }

        /// <summary>
        /// Returns an empty string when the form is valid. Each failing check overwrites ret, so
        /// only the message from the last failing check is returned.
        /// </summary>
        private string ValidateData()
        {
            string ret = "";

            if (string.IsNullOrEmpty(EntryName.Text))
            {
                ret = AppResources.PageProfileMessageErro4;
            }

            if (string.IsNullOrEmpty(EntryEmail.Text))
            {
                ret = AppResources.PageProfileMessageErro6;
            }

            Int32.TryParse((string)PickerBirthDD.SelectedItem, out int BirthDay);
            Int32.TryParse((string)PickerBirthMM.SelectedItem, out int BirthMonth);
            Int32.TryParse((string)PickerBirthYY.SelectedItem, out int BirthYear);

            // An impossible date is flagged only when all three parts are picked, and an
            // incomplete date is accepted.
            if (BirthDay > 0 && BirthMonth > 0 && BirthYear > 0)
            {
                try
                {
                    DateTime tmpBirth = new DateTime(BirthYear, BirthMonth, BirthDay);
                }
                catch { ret = AppResources.PageProfileMessageErro7; }
            }

            return ret;
        }

        private async Task<bool> SaveProfile(LoyaltyClient NewProfile)
        {
            // The stored card is read again so that fields this form does not edit keep their
            // stored values.
            var OldProfile = await Task.Run(() =>
            {
                return ApplicationManager.Instance.LoyaltyManager?.GetCardInfo();
            });

            if (OldProfile == null)
            {
                // A false result makes the caller show the failure alert and stay on the page.
                return false;
            }

            OldProfile.Nome = NewProfile.Nome;
            OldProfile.Dn = NewProfile.Dn;
            OldProfile.Email = NewProfile.Email;
            OldProfile.CP = NewProfile.CP;
            OldProfile.Localidade = NewProfile.Localidade;
            OldProfile.Telemovel = NewProfile.Telemovel;
            OldProfile.Sexo = NewProfile.Sexo;
            OldProfile.Contribuinte = string.IsNullOrEmpty(NewProfile.Contribuinte) ? "0" : NewProfile.Contribuinte;

            return await Task.Run(() =>
            {
                // The result of UpdateCardInfo becomes the save result seen by
                // BtnSaveProfile_Clicked.
                return ApplicationManager.Instance.LoyaltyManager.UpdateCardInfo(OldProfile);
            });
        }

        /// <summary>
        /// Called with true before each fetch or save and with false once the result is back on the
        /// main thread.
        /// </summary>
        private void ToggleLoading(bool ShowIt)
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
