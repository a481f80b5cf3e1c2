using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RestaurantApp;

namespace GalvaFen.Views
{
    public partial class CardPage : ContentPage
    {
        public CardPage()
        {
            // Loads the XAML layout; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
