/*
 * Root navigation page of the app; its layout comes from the paired XAML.
 */
using System.ComponentModel;
using GalvaFen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen
{
    [DesignTimeVisible(false)]
    public partial class MainPage : NavigationPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public MainPage()
        {
            // Builds the page from its XAML, so child elements exist only after this call.
            InitializeComponent();

        }
    }
}
