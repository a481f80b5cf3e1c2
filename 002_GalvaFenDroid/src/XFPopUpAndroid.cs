/*
 * Shows Xamarin.Forms popups as full-screen Android dialogs. Init stores the activity and
 * subscribes the single static instance to XFPopUp's show message; Show uses the stored activity,
 * so Init must run before any popup is sent. Each message renders the popup's Forms content to a
 * native view sized to the screen minus half the status bar height. That view is placed in an
 * untitled, non-cancelable dialog with a transparent background that fills the window, and the
 * dialog is dismissed when the popup raises OnClose.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;
using GalvaFen.Core;
using Unified.Droid.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GalvaFen.Droid
{
    public class XFPopUpAndroid
    {
        static Activity Activity;
        static XFPopUpAndroid Instance = new XFPopUpAndroid();
        
        public static void Init(Activity activity)
        {
            Activity = activity;
            MessagingCenter.Subscribe<XFPopUp>(Instance, XFPopUp.XFPOPUP_SHOW_MESSAGE, Instance.Show, null);
        }

        void Show(XFPopUp popup)
        {
            // Looks up the system status bar height resource; if it is not found, the id is 0 and
            // the height stays 0.
            int resourceId = Activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            int statusBarHeight = 0;

            if (resourceId > 0)
                statusBarHeight = Activity.Resources.GetDimensionPixelSize(resourceId);

            // Example: a screen height of 800 with a 48 px status bar gives 800 - 24 = 776.
            var formsRect = new Rectangle(0, 0, ScreenUtils.ScreenWidth.Value, ScreenUtils.ScreenHeight.Value - (statusBarHeight/2));            

            var androidDialog = new Dialog(Activity);
            androidDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            androidDialog.SetContentView(ConvertFormsToNative(Activity, popup.GetPopUpContentView(), formsRect));
            // Back presses and outside touches do not close the dialog; only the popup's OnClose
            // handler dismisses it.
            androidDialog.SetCancelable(false);

            var layoutParams = new WindowManagerLayoutParams();

            // Copies the window's current attributes, overrides only the size, and assigns them
            // back below.
            layoutParams.CopyFrom(androidDialog.Window.Attributes);
            layoutParams.Width = WindowManagerLayoutParams.MatchParent;
            layoutParams.Height = WindowManagerLayoutParams.MatchParent;

            androidDialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            androidDialog.Window.SetSoftInputMode(SoftInput.StateVisible);

            androidDialog.Window.Attributes = layoutParams;
            androidDialog.Show();

            EventHandler popupClose = null;
            popupClose = (object e, EventArgs args) => {
                popup.OnClose -= popupClose;
                androidDialog.Dismiss();
            };

            // Each Show adds its own handler, which removes itself once it has dismissed its dialog.
            popup.OnClose -= popupClose;
            popup.OnClose += popupClose;

        }

        //Helper
        public static Android.Views.View ConvertFormsToNative(Context context, Xamarin.Forms.View view, Rectangle size)
        {
            // The renderer is created for the given context, its layout is updated, and the Forms
            // view is laid out to the given rectangle before the native view is returned.
            var renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(view, context);

            renderer.Tracker.UpdateLayout();
            view.Layout(size);
            return renderer.View;
        }       

    }
}
