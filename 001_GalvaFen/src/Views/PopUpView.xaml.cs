/*
 * Shows a title, a message and a close button as a popup by handing this view to an XFPopUp
 * helper. Show opens it through the helper, and the close button closes it, then raises OnClose.
 */
using System;
using GalvaFen.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpView : ContentView
    {
        private XFPopUp XFPopUp;

        public PopUpView(string title, string message, string buttonCloseText= "Fechar")
        {
            InitializeComponent();

            XFPopUp = new XFPopUp(this);

            LabelTitle.Text = title;
            LabelMessage.Text = message;
            ButtonClose.Text = buttonCloseText;
        }

        public void Show()
        {
            XFPopUp.Show();
        }

        private void ButtonCloseClickEvent(object sender, EventArgs e)
        {
            XFPopUp.Close();

            // Runs after Close so subscribers see a closed popup; the sender is the button, and
            // with no handlers nothing is raised.
            OnClose?.Invoke(sender, EventArgs.Empty);
        }

        public event EventHandler OnClose;
    }
}
