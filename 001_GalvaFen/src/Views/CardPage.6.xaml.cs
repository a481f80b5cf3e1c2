namespace GalvaFen.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using RestaurantApp;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardPage : ContentPage
	{
		public CardPage()
		{
			// Builds the XAML tree; userCardView is null until this runs.
			InitializeComponent();
		}
	}
}
