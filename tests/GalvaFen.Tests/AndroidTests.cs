/*
 * Each test plays the phone starting or calling into the Android head: AppHost.Start launches the
 * app, and the tests then call the Firebase service or the views directly, as the system would.
 * They check what the phone showed, either through app.Shown or through Phone.Screen's history,
 * and what the server recorded in ApiHost.State. app.Run executes a delegate on the app's main
 * thread and returns its result, which is how thread identity and UI calls are tested.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Gms.Common;
using Android.OS;
using RemoteMessage = Firebase.Messaging.RemoteMessage;
using GalvaFen.Core;
using GalvaFen.Droid.Notifications;
using GalvaFen.Views;
using Unified.Droid.Utils;
using Xamarin.Forms;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The Android head's own jobs once the phone started the app: push messages and tokens,
    /// popups as dialogs, and the Play services check.
    /// </summary>
    public class AndroidTests : ServerTest
    {
        [Fact]
        public void PushMessage_WhileTheAppIsOpen_ShowsItsTitleAndBodyInAPopupOnTheMainThread()
        {
            using (var app = AppHost.Start())
            {
                app.WaitForPage<AuthenticationLandingPage>();
                int? shownOn = null;
                // The handler stores the id of the thread the show message arrives on, to compare
                // with the main thread afterwards.
                MessagingCenter.Subscribe<XFPopUp>(this, XFPopUp.XFPOPUP_SHOW_MESSAGE, popup => shownOn = Thread.CurrentThread.ManagedThreadId);

                // Firebase hands the message in on a thread of its own.
                new FirebaseMessagingService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { { "title", "Promoção" }, { "body", "Hoje há pontos a dobrar." } }));
                // The message comes in off the main thread, so the dialog appears later and the
                // test must wait for it.
                app.WaitUntil(() => app.Shown.Any(s => s.Kind == "dialog"), "the popup");

                // The dialog text is the view name, title, body and close label joined by " | ".
                Assert.Equal("PopUpView: Promoção | Hoje há pontos a dobrar. | Fechar", app.Shown.Single(s => s.Kind == "dialog").Text);
                // app.Run reports the main thread's id, so equality shows the popup was shown
                // there and not on Firebase's thread.
                Assert.Equal(app.Run(() => Thread.CurrentThread.ManagedThreadId), shownOn);
            }
        }

        [Fact]
        public void PushMessage_WithNoActivityCreated_BecomesANotification()
        {
            // Clearing the static Activity by reflection leaves the app with no activity, so the
            // service has to fall back to a notification.
            typeof(GalvaFen.Droid.MainActivity).GetProperty("Activity").SetValue(null, null);
            // Emptying the screen history first lets Single find only this test's notification.
            Phone.Screen.Clear();

            new FirebaseMessagingService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { { "title", "Promoção" }, { "body", "Hoje há pontos a dobrar." } }));

            // The notification text is the title and the body joined by ": ".
            Assert.Equal("Promoção: Hoje há pontos a dobrar.", Phone.Screen.History.Single(s => s.Kind == "notification").Text);
        }

        [Fact]
        public void NewPushToken_RegistersTheDeviceOnTheServer()
        {
            using (var app = AppHost.Start())
            {
                app.WaitForPage<AuthenticationLandingPage>();

                new FirebaseMessagingService().OnNewToken("fcm-token-1");

                // No wait comes before this check, so the registration must already be recorded
                // when OnNewToken returns.
                var registration = Assert.Single(ApiServer.ApiHost.State.DeviceRegistrations);
                Assert.Equal((int)RestaurantApp.Manager.PlatformEnum.Android, registration.PlatformId);
                Assert.Equal(ApplicationManager.Instance.GetUUID(), registration.DeviceUID);
                // NotNull guards against the equality above passing only because both UUIDs are
                // null.
                Assert.NotNull(registration.DeviceUID);
                Assert.Equal("fcm-token-1", registration.FCMToken);
                Assert.Equal(Build.Device, registration.DeviceName);
                Assert.Equal(Build.Model, registration.DeviceModel);
            }
        }

        [Fact]
        public void Popup_BecomesAScreenSizedDialogHoldingItsContent_ThatItsCloseButtonDismisses()
        {
            using (var app = AppHost.Start())
            {
                app.WaitForPage<AuthenticationLandingPage>();

                var popup = app.Run(() =>
                {
                    var view = new PopUpView("Título", "Mensagem", "Fechar");
                    view.Show();
                    return view;
                });

                var shown = app.Shown.Single(s => s.Kind == "dialog");
                // The dialog holds the PopUpView itself as its item.
                Assert.Same(popup, shown.Item);
                // Laid out to the screen, less half the status bar's 63 pixels (24 dp).
                Assert.Equal(new Rectangle(0, 0, ScreenUtils.ScreenWidth.Value, ScreenUtils.ScreenHeight.Value - 31), popup.Bounds);

                app.Run(() => popup.FindByName<Button>("ButtonClose").SendClicked());
                // After the close click, the last screen entry is the dismissal of that same view.
                Assert.Equal("dialog dismissed", app.Shown.Last().Kind);
                Assert.Same(popup, app.Shown.Last().Item);
            }
        }

        [Fact]
        public void PlayServicesUnavailable_TheStartShowsADialogWithTheError()
        {
            // The Play services state is set before the start, since the check runs while the app
            // starts.
            GoogleApiAvailability.Instance.State = ConnectionResult.ServiceVersionUpdateRequired;
            using (var app = AppHost.Start())
            {
                var dialog = app.Shown.Single(s => s.Kind == "dialog");

                // The dialog names the error code and has a single OK button.
                Assert.Equal("Notificações desactivadas: SERVICE_VERSION_UPDATE_REQUIRED [OK]", dialog.Text);
                // The start goes on behind the dialog.
                app.WaitForPage<AuthenticationLandingPage>();
            }
        }
    }
}
