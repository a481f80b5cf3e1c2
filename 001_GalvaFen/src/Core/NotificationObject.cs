/*
 * Holds a title and message and shows them in a new PopUpView, passing "Fechar" as its third
 * argument, each time ShowNotification runs.
 */
using Xamarin.Forms;
using GalvaFen.Views;

namespace GalvaFen.Core
{
    public class NotificationObject 
    {
        protected string NotificationTitle;
        protected string NotificationBody;

        public NotificationObject(string title = null, string message = null)
        {
            NotificationTitle = title;
            NotificationBody = message;
        }

        public void ShowNotification()
        {
            PopUpView popUp = new PopUpView(NotificationTitle, NotificationBody, "Fechar");
            popUp.Show();
        }

    }
}
