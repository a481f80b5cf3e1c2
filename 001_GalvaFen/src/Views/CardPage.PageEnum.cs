/*
 * Adds to the XAML-compiled CardPage a nested enum that names three views.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System.Net.Http;
using System.Web;
using RestaurantApp;


namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardPage : ContentPage 
    {
        /// <summary>
        /// Private by default; Card is 0, Vouchers 1, Transactions 2.
        /// </summary>
        enum PageEnum{
            Card,
            Vouchers,
            Transactions,
        };


    }
}
