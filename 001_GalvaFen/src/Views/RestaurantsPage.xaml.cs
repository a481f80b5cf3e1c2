using GalvaFen.Core;
using GalvaFen.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestaurantsPage : ContentPage
    {
        private async void LoadItems()
        {
            var restaurants = await RestaurantModel.GetRestaurantModelsAsync();
            // LoadItems runs on the thread pool, so the list and overlay are changed on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ApplyItems(restaurants);
                ToggleLoading(false);
            });
        }

        private void ApplyItems(IEnumerable<RestaurantModel> items)
        {
            CollectionViewRestaurants.ItemsSource = items;
        }

        /// <summary>
        /// Loads the chosen restaurant in full (its phones and images come only with the full
        /// store) and its page content, then opens the page made for it; nothing opens when the
        /// load fails.
        /// </summary>
        private void OpenRestaurant(object sender, Func<RestaurantModel, Page> createPage)
        {
            // Each button inherits the RestaurantModel of its list item as its BindingContext.
            var restaurant = (sender as Button)?.BindingContext as RestaurantModel;
            if (restaurant?.StoreID == null)
                return;

            ToggleLoading(true);
            Task.Run(() =>
            {
                RestaurantModel model = null;
                try
                {
                    var manager = ApplicationManager.Instance;
                    model = new RestaurantModel(manager.GetStore(restaurant.StoreID.Value, true));
                    var contents = manager.GetCms(manager.CurrentLanguage.LanguageID, CmsGroupId: 0, getCmsStores: true);
                    model.CMSContent = contents?.FirstOrDefault(x => x.StoreID == restaurant.StoreID)?.Content;
                }
                catch (Exception exp)
                {
                    ExceptionsHandler.HandleException(exp);
                    model = null;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    ToggleLoading(false);
                    if (model != null)
                        Navigation.PushAsync(createPage(model));
                });
            });
        }

        private void ConceptButtonClickedEvent(object sender, EventArgs e)
        {
            OpenRestaurant(sender, model => new RestaurantConceptPage(model));
        }

        private void ContactsButtonClickedEvent(object sender, EventArgs e)
        {
            OpenRestaurant(sender, model => new RestaurantContactsPage(model));
        }

        private void ToggleLoading(bool ShowIt)
        {
            if (ShowIt)
                LoadingView.Show();
            else
                LoadingView.Hide();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ItemsSource stays null only until the first load finishes, so coming back to the
            // page does not fetch again.
            if (CollectionViewRestaurants.ItemsSource == null)
            {
                ToggleLoading(true);
                Task.Run(LoadItems);
            }
        }

        public RestaurantsPage()
        {
            InitializeComponent();
        }
    }
}
