/*
 * Lets the user choose phone number or email registration and opens the matching registration
 * page. Each option button stores its choice in SelectedOption and pushes that page at once. Next
 * pushes a fresh page for whatever was stored. Changing SelectedOption restyles and re-enables the
 * buttons through UpdateSelectedButton.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationRegistrationSelectionPage : ContentPage
    {
        enum OptionEnum
        {
            Unspecified,
            PhoneNumber,
            Email,
        }
        /// <summary>
        /// The constructor never calls UpdateSelectedButton, so button states before the first
        /// choice come from the XAML.
        /// </summary>
        OptionEnum _selectedOption = OptionEnum.Unspecified;
        OptionEnum SelectedOption
        {
            get => _selectedOption;
            set
            {
                // Assigning the current option returns early and skips the button refresh.
                if (value == _selectedOption) return;
                _selectedOption = value;
                UpdateSelectedButton();
            }
        }

        void UpdateSelectedButton()
        {
            var normalStyle = Application.Current.Resources["ToggleButtonStyle"] as Style;
            ButtonPhoneNumber.Style = normalStyle;
            ButtonEmail.Style = normalStyle;

            // The chosen option's button is disabled. For example, PhoneNumber disables
            // ButtonPhoneNumber and enables ButtonEmail.
            ButtonPhoneNumber.IsEnabled = SelectedOption != OptionEnum.PhoneNumber;
            ButtonEmail.IsEnabled = SelectedOption != OptionEnum.Email;

            ButtonNext.IsEnabled = SelectedOption != OptionEnum.Unspecified;
        }

        void PhoneNumberButtonClickedEvent(object sender, System.EventArgs e)
        {
            SelectedOption = OptionEnum.PhoneNumber;
            // The choice stays stored on this page, so Next later pushes the same kind of page.
            Navigation.PushAsync(new AuthenticationRegistrationPhoneNumberPage());
        }
        void EmailButtonClickedEvent(object sender, System.EventArgs e)
        {
            SelectedOption = OptionEnum.Email;
            Navigation.PushAsync(new AuthenticationRegistrationEmailPage());
        }

        void ButtonNextClickedEvent(object sender, System.EventArgs e)
        {
            Page nextPage = null;
            switch (SelectedOption)
            {
                case OptionEnum.PhoneNumber:
                    nextPage = new AuthenticationRegistrationPhoneNumberPage();
                    break;
                case OptionEnum.Email:
                    nextPage = new AuthenticationRegistrationEmailPage();
                    break;
            }

            // When the option is Unspecified, neither case matches and nothing is pushed.
            if (nextPage != null)
            {
                Navigation.PushAsync(nextPage);
            }
        }

        public AuthenticationRegistrationSelectionPage()
        {
            InitializeComponent();
        }
    }
}
