/*
 * Shows a carousel of news items with the card's total savings. The first time the page appears,
 * it loads both in the background under a loading overlay, and the overlay is hidden once they are
 * bound. Tapping an item's button opens that item's detail page. A pending app notification is
 * shown when the page appears and then cleared.
 */
using GalvaFen.Core;
using GalvaFen.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        string cardSavings;
        /// <summary>
        /// Raising the change notification lets the XAML binding refresh when the savings text
        /// arrives from the background load.
        /// </summary>
        public string CardSavings { get { return cardSavings; } set { cardSavings = value; OnPropertyChanged("CardSavings"); } }

        private async void LoadItems()
        {
            var news = await Models.NewsModel.GetNewsModelsAsync();

            var result = await Task.Run(() => ApplicationManager.Instance.LoyaltyManager.GetCardStatisticDiscounts(false));
            // The "C" format uses the culture of the running thread. The constructor sets the
            // default thread culture to pt-PT.
            var savings = result.Discount.ToString("C");
            // LoadItems runs on the thread pool, so changes to the savings, the carousel and the
            // overlay are posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                CardSavings = savings;
                ApplyItems(news);
                ToggleLoading(false);
            });
        }

        void ApplyItems(IEnumerable<NewsModel> items)
        {
            CarouselViewNews.ItemsSource = items;
        }

        void NewsButtonClickedEvent(object sender, EventArgs e)
        {
            // The tap is ignored if the sender is not a Button or its binding context is not a
            // NewsModel.
            var btn = sender as Button;
            if (btn != null)
            {
                var news = btn.BindingContext as NewsModel;
                if (news != null)
                {
                    Navigation.PushAsync(new NewsDetailsPage(news));
                }

            }
        }

        void ToggleLoading(bool ShowIt)
        {
            if (ShowIt)
                LoadingView.Show();
            else
                LoadingView.Hide();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null source means nothing has loaded yet, so returning to the page does not
            // reload.
            if (this.CarouselViewNews.ItemsSource == null)
            {
                ToggleLoading(true);
                Task.Run(LoadItems);
            }

            if (App.PendingNotification != null)
            {
                App.PendingNotification.ShowNotification();
                // Clearing it ensures the notification is shown only once.
                App.PendingNotification = null;
            }
        }

        public NewsPage()
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("pt-PT");
            // The page binds to itself, so XAML bindings resolve against properties such as
            // CardSavings.
            this.BindingContext = this;

            InitializeComponent();
        }
    }
}
