using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalvaFen.Views;
using RestaurantApp;
using GalvaFen.Core;
using Xamarin.Essentials;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace GalvaFen
{
    /// <summary>
    /// Classe principal da aplicação
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Notificação pendente, para quando a app vem do estado em segundo plano para o principal por meio da notificação
        /// </summary>
        public static NotificationObject PendingNotification { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        public App(bool GoToNotification = false)
        {
            InitializeComponent();

            // Subscribing before MainPage is set lets a notification be stored even before the
            // splash page starts.
            MessagingCenter.Subscribe<NotificationObject>(this, "PendingNotification", PendingNotificationEvent);

            // Começa pela página Splash
            MainPage = new SplashPage(GoToNotification);
        }

        /// <summary>
        /// Evento chamado quando app vem do estado em segundo plano para o principal por meio da notificação
        /// </summary>
        private void PendingNotificationEvent(NotificationObject notification)
        {
            // Only the first notification delivered after subscribing is kept, because the
            // subscription is dropped right after it. A later message on this channel goes unheard
            // until a new App is constructed, since nothing here subscribes again.
            PendingNotification = notification;
            MessagingCenter.Unsubscribe<NotificationObject>(this, "PendingNotification");
        }

        /// <summary>
        /// Chamado quando o aplicativo está sendo iniciado
        /// </summary>
        protected override void OnStart()
        {
        }

        /// <summary>
        /// Manipuladores de ciclo de vida do aplicativo
        /// </summary>
        protected override void OnSleep()
        {
            // After sleep, no pending notification is captured here, so one sent while returning
            // from the background is not stored.
            MessagingCenter.Unsubscribe<NotificationObject>(this, "PendingNotification");
        }

        /// <summary>
        /// Manipuladores de ciclo de vida do aplicativo
        /// </summary>
        protected override void OnResume()
        {
        }
    }
}
