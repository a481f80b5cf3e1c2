/*
 * Lets the user pick how to log in or recover access: by phone number, client card or email, each
 * with its own login page. The constructor stores the recover flag, phone number and email, and
 * the phone and email pages receive them whenever they are pushed, while the card page gets no
 * arguments. A page is pushed either straight from an option button or from the Next button, which
 * routes on the selected option. Changing the selected option restyles and re-enables the option
 * buttons and Next.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationLoginSelectionPage : ContentPage
    {
        private bool RecoverMode;
        private string PhoneNumber { get; }
        private string Email { get; }

        enum OptionEnum { Unspecified, PhoneNumber, ClientCard, Email }
        private OptionEnum _selectedOption;
        /// <summary>
        /// The setter returns early when the value is unchanged, so buttons are only refreshed on a
        /// real change.
        /// </summary>
        private OptionEnum SelectedOption
        {
            get { return _selectedOption; }
            set
            {
                if (value == _selectedOption)
                    return;
                _selectedOption = value;
                UpdateSelectedButton();
            }
        }

        /// <summary>
        /// All three option buttons get the same shared style, and only the selected one is
        /// disabled. Next is enabled once any option other than Unspecified is chosen.
        /// </summary>
        private void UpdateSelectedButton()
        {
            var style = Application.Current.Resources["ToggleButtonStyle"] as Style;
            ButtonPhoneNumber.Style = style;
            ButtonClientCard.Style = style;
            ButtonEmail.Style = style;
            ButtonPhoneNumber.IsEnabled = !(SelectedOption == OptionEnum.PhoneNumber);
            ButtonClientCard.IsEnabled = !(SelectedOption == OptionEnum.ClientCard);
            ButtonEmail.IsEnabled = !(SelectedOption == OptionEnum.Email);
            ButtonNext.IsEnabled = SelectedOption != OptionEnum.Unspecified;
        }

        #region Events
        private void PhoneNumberButtonClickedEvent(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new AuthenticationLoginPhoneNumberPage(RecoverMode, PhoneNumber));
        }

        private void ClientCardButtonClickedEvent(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new AuthenticationLoginCardPage());
        }

        private void EmailButtonClickedEvent(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new AuthenticationLoginEmailPage(RecoverMode, Email));
        }

        /// <summary>
        /// Only PhoneNumber and Email build a page here; for ClientCard or Unspecified, targetPage
        /// stays null and nothing is pushed.
        /// </summary>
        private void ButtonNextClickedEvent(object sender, System.EventArgs e)
        {
            Page targetPage = null;
            switch (SelectedOption)
            {
                case OptionEnum.PhoneNumber:
                    targetPage = new AuthenticationLoginPhoneNumberPage(RecoverMode, PhoneNumber);
                    break;
                case OptionEnum.Email:
                    targetPage = new AuthenticationLoginEmailPage(RecoverMode, Email);
                    break;
            }
            if (targetPage != null)
                Navigation.PushAsync(targetPage);
        }
        #endregion

        public AuthenticationLoginSelectionPage(bool recoverMode = false, string phoneNumber = null, string email = null)
        {
            RecoverMode = recoverMode;
            PhoneNumber = phoneNumber;
            Email = email;

            // Named controls such as ButtonClientCard and GridOptions exist only after
            // InitializeComponent, so the layout code below must come after it.
            InitializeComponent();

            // In recover mode the client card button is hidden and row 0 of GridOptions is sized
            // to its content. Otherwise the button is shown and row 0 is collapsed to zero height.
            if (RecoverMode)
            {
                ButtonClientCard.IsVisible = false;
                GridOptions.RowDefinitions[0].Height = GridLength.Auto;
            }
            else
            {
                ButtonClientCard.IsVisible = true;
                GridOptions.RowDefinitions[0].Height = 0;
            }
        }
    }
}
