/*
 * Wraps a ContentView to be shown as a popup. Show only broadcasts XFPOPUP_SHOW_MESSAGE through
 * MessagingCenter with this instance as sender, so a subscriber to that message must fetch the
 * view via GetPopUpContentView and display it. Close hides nothing itself; it just raises OnClose
 * so listeners can react.
 */
using System;
using Xamarin.Forms;

namespace GalvaFen.Core
{
    public class XFPopUp
    {
        public const string XFPOPUP_SHOW_MESSAGE = "XFPopUp.Show";

        private ContentView PopUpContentView;

        public event EventHandler OnClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="XFPopUp"/> class.
        /// </summary>
        /// <param name="popupContentView">Popup content view.</param>
        public XFPopUp(ContentView popupContentView)
        {
            this.PopUpContentView = popupContentView;
        }

        public ContentView GetPopUpContentView()
        {
            return this.PopUpContentView;
        }

        public void Show()
        {
            MessagingCenter.Send(this, XFPOPUP_SHOW_MESSAGE);
        }

        public void Close()
        {
            if (OnClose != null)
            {
               OnClose(this, EventArgs.Empty);
            }
        }
    }
}
