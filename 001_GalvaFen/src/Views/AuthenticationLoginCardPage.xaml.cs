using GalvaFen.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationLoginCardPage : ContentPage
    {
        public AuthenticationLoginCardPage()
        {
            InitializeComponent();
        }

        void ValidateCardNumber(string CardNumber)
        {
            // Whitespace-only input counts as blank; the button starts disabled in the page
            // markup.
            ButtonNext.IsEnabled = !string.IsNullOrWhiteSpace(CardNumber);
        }
        /// <summary>
        /// Both the Next button and the Done key lead here.
        /// </summary>
        void NavigateToPassword()
        {
            Navigation.PushAsync(new AuthenticationLoginPasswordPage(null, EntryCard.Text, null));
        }

        private void EntryCard_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;

            // Assigning Text inside this handler raises TextChanged again, so the handler is
            // detached while the old value is restored.
            if (entry.Text.Length > 10)
            {
                //we've gone over the character limit, so restore the old value.
                entry.TextChanged -= EntryCard_TextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += EntryCard_TextChanged;
            }

            ValidateCardNumber(e.NewTextValue);
        }

        private void EntryCard_Completed(object sender, EventArgs e)
        {
            // The keyboard's Done key raises Completed even while ButtonNext is disabled, so this
            // guard keeps a blank card number from moving on.
            if (!ButtonNext.IsEnabled)
            {
                return;
            }
            NavigateToPassword();
        }

        private void ButtonNext_Clicked(object sender, EventArgs e)
        {
            NavigateToPassword();
        }
    }
}
