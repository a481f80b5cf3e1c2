/*
 * Shows a list of notifications that reloads every time the page appears. The fetch runs on a
 * background task and the result is handed to the list on the main thread. Tapping a row opens a
 * popup with its title and message.
 */
using GalvaFen.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage 
    {
        private async void LoadItems()
        {
            IEnumerable<NotificationModel> items = await NotificationModel.GetNotificationModelsAsync();
            // LoadItems runs on a thread-pool thread, so setting ItemsSource must go through the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ApplyItems(items);
            });
        }

        private void ApplyItems(IEnumerable<NotificationModel> items)
        {
            ListViewNotifications.ItemsSource = items;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on each appearance, so returning to the page refetches and replaces the list.
            Task.Run(LoadItems);
        }

        public NotificationsPage()
        {
            InitializeComponent();
        }
        void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            
        }

        public void LvItemTapped(object sender, ItemTappedEventArgs e)
        {

            NotificationModel notification = e.Item as NotificationModel;

            // Taps on items that are not a NotificationModel are ignored.
            if (notification == null)
                return;
                       
            PopUpView popUpView = new PopUpView(notification.MessageTitle, notification.Message, "Fechar");
            popUpView.Show();

        }


    }

}
