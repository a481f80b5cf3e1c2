/*
 * UI tests that drive the login and password-recovery pages of a started app with the seeded demo
 * client's details. They check the card tab, the alerts shown and the reset requests the test API
 * server records. Each flow opens through OpenLogin or OpenRecovery, types through Next, and logs
 * in through EnterPassword, which waits for RootPage. Next, WaitForAlert, CardTabNumber and Find
 * are internal so that RegistrationTests can share them; all UI work runs through app.Run.
 */
using System;
using System.Linq;
using GalvaFen.Resources;
using GalvaFen.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// Signing in from the landing page with the phone number, the card number or the e-mail and
    /// the password; recovering the password; the next start with the card a login saved.
    /// </summary>
    public class SignInTests : ServerTest
    {
        /// <summary>
        /// The seeded demo client's card, phone, e-mail and password.
        /// </summary>
        const string DemoCard = "2900000000017";
        const string DemoPhone = "912345678";
        const string DemoEmail = "marta.ribeiro@example.com";
        const string DemoPassword = "Galva2024";
        // The card's last nine digits: the number the card tab shows and the card page takes.
        const string ShownCard = "000000017";

        [Fact]
        public void LoginByPhone_ChosenDialCodeAndPassword_ShowsTheCardOnTheRootPage()
        {
            using (var app = AppHost.Start())
            {
                var phonePage = OpenLogin<AuthenticationLoginPhoneNumberPage>(app, "ButtonPhoneNumber");
                // The flag's source is kept so the wait below can tell when it changes.
                var flag = phonePage.FindByName<Image>("ImagePhoneNumberIndicative");
                var shownFlag = flag.Source;
                // The answer is given before the tap that opens the dial code sheet.
                app.Answer("Portugal (+351)");
                app.Run(() => Find<Button>(phonePage, b => b.Text == null).SendClicked());
                // Waits until the flag differs from the one first shown, so the chosen code is
                // applied before the number is typed.
                app.WaitUntil(() => app.Run(() => flag.Source) != shownFlag, "the chosen dial code's flag");
                Next(app, phonePage, "EntryPhoneNumber", DemoPhone);

                EnterPassword(app, DemoPassword);

                // The card tab shows ShownCard, the last nine digits of DemoCard.
                Assert.Equal(ShownCard, CardTabNumber(app));
            }
        }

        [Fact]
        public void LoginByPhone_WrongPassword_ShowsTheLoginErrorAndStays()
        {
            using (var app = AppHost.Start())
            {
                Next(app, OpenLogin<AuthenticationLoginPhoneNumberPage>(app, "ButtonPhoneNumber"), "EntryPhoneNumber", DemoPhone);
                var passwordPage = app.WaitForPage<AuthenticationLoginPasswordPage>();

                // A wrong password for the demo client.
                Next(app, passwordPage, "EntryPassword", "Galva2025");

                WaitForAlert(app, AppResources.LoginError);
                Assert.Same(passwordPage, app.Visible<AuthenticationLoginPasswordPage>());
                // No RootPage is visible, so the login did not happen.
                Assert.Null(app.Visible<RootPage>());
            }
        }

        [Fact]
        public void LoginByPhone_NumberWithLetters_IsRefusedByThePage()
        {
            using (var app = AppHost.Start())
            {
                var phonePage = OpenLogin<AuthenticationLoginPhoneNumberPage>(app, "ButtonPhoneNumber");

                // A letter in the number makes the page refuse it with the validation alert.
                Next(app, phonePage, "EntryPhoneNumber", "91234567a");

                WaitForAlert(app, AppResources.PhoneValidationError);
                Assert.Same(phonePage, app.Visible<AuthenticationLoginPhoneNumberPage>());
            }
        }

        [Fact]
        public void LoginByCard_NumberAsTheCardTabShowsIt_ShowsTheCardOnTheRootPage()
        {
            using (var app = AppHost.Start())
            {
                // The card page takes the nine digits shown, not the full card code.
                Next(app, OpenLogin<AuthenticationLoginCardPage>(app, "ButtonClientCard"), "EntryCard", ShownCard);

                EnterPassword(app, DemoPassword);

                Assert.Equal(ShownCard, CardTabNumber(app));
            }
        }

        [Fact]
        public void LoginByEmail_ShowsTheCardOnTheRootPage()
        {
            using (var app = AppHost.Start())
            {
                Next(app, OpenLogin<AuthenticationLoginEmailPage>(app, "ButtonEmail"), "EntryEmail", DemoEmail);

                EnterPassword(app, DemoPassword);

                Assert.Equal(ShownCard, CardTabNumber(app));
            }
        }

        [Fact]
        public void LoginByEmail_AddressWithNoAccount_ShowsTheLoginError()
        {
            using (var app = AppHost.Start())
            {
                // An address with no account still reaches the password page; the error comes only
                // after the password.
                Next(app, OpenLogin<AuthenticationLoginEmailPage>(app, "ButtonEmail"), "EntryEmail", "nobody@example.com");
                var passwordPage = app.WaitForPage<AuthenticationLoginPasswordPage>();

                Next(app, passwordPage, "EntryPassword", DemoPassword);

                WaitForAlert(app, AppResources.LoginError);
                Assert.Same(passwordPage, app.Visible<AuthenticationLoginPasswordPage>());
            }
        }

        [Fact]
        public void RecoverBySms_FromThePasswordPage_AsksSendsAndReturnsToTheLandingPage()
        {
            using (var app = AppHost.Start())
            {
                // The first landing page is kept, to tell it apart from the one the recovery
                // returns to.
                var landing = app.Visible<AuthenticationLandingPage>();
                Next(app, OpenLogin<AuthenticationLoginPhoneNumberPage>(app, "ButtonPhoneNumber"), "EntryPhoneNumber", DemoPhone);
                // Recovery opens from the password page reached with the demo phone.
                var recoverPage = OpenRecovery<AuthenticationLoginPhoneNumberPage>(app, "ButtonPhoneNumber");

                app.Run(() => recoverPage.FindByName<Button>("ButtonNext").SendClicked());

                WaitForAlert(app, string.Format(AppResources.ResetPhoneOK, DemoPhone));
                // Waits for a new landing page instance, not the first one.
                app.WaitUntil(() => app.Visible<AuthenticationLandingPage>() is AuthenticationLandingPage page && page != landing, "the landing page");
                // Shown keeps what was displayed, so the question asked before sending can still
                // be checked after the return.
                Assert.Contains(app.Shown, s => s.Item is AlertArguments a && a.Message == string.Format(AppResources.QuestionResetPhone, DemoPhone));
                var reset = Assert.Single(ApiServer.ApiHost.State.ResetRequests);
                // Exactly one reset request, by SMS, for the demo card found from the phone.
                Assert.Equal(("SMS", DemoCard), (reset.Channel, reset.COD_CARTAO));
            }
        }

        [Fact]
        public void RecoverByEmail_FromThePasswordPage_AsksSendsAndReturnsToTheLandingPage()
        {
            using (var app = AppHost.Start())
            {
                var landing = app.Visible<AuthenticationLandingPage>();
                Next(app, OpenLogin<AuthenticationLoginEmailPage>(app, "ButtonEmail"), "EntryEmail", DemoEmail);
                var recoverPage = OpenRecovery<AuthenticationLoginEmailPage>(app, "ButtonEmail");

                app.Run(() => recoverPage.FindByName<Button>("ButtonNext").SendClicked());

                // The e-mail message puts line breaks around the address and ends with a period.
                WaitForAlert(app, AppResources.ResetEmailOK + "\n" + DemoEmail + "\n.");
                app.WaitUntil(() => app.Visible<AuthenticationLandingPage>() is AuthenticationLandingPage page && page != landing, "the landing page");
                // The question ends with the address and a question mark.
                Assert.Contains(app.Shown, s => s.Item is AlertArguments a && a.Message == AppResources.QuestionResetEmail + "\n" + DemoEmail + "?");
                var reset = Assert.Single(ApiServer.ApiHost.State.ResetRequests);
                // This time the channel is Email, again for the demo card.
                Assert.Equal(("Email", DemoCard), (reset.Channel, reset.COD_CARTAO));
            }
        }

        [Fact]
        public void NextStart_AfterALoginOnThePages_GoesStraightToTheCard()
        {
            string filesDir;
            // The first start logs in by e-mail, and its files directory is kept for after it is
            // disposed.
            using (var first = AppHost.Start())
            {
                Next(first, OpenLogin<AuthenticationLoginEmailPage>(first, "ButtonEmail"), "EntryEmail", DemoEmail);
                EnterPassword(first, DemoPassword);
                filesDir = first.FilesDir;
            }

            // Starting with the same files directory gives the saved login, so the card shows at
            // once.
            using (var app = AppHost.Start(filesDir: filesDir))
            {
                Assert.Equal(ShownCard, CardTabNumber(app));
                // The landing page was never shown on this start.
                Assert.DoesNotContain(app.Shown, s => s.Item is AuthenticationLandingPage);
            }
        }

        /// <summary>Landing page, Login, then the option's button: the page it opens.</summary>
        static T OpenLogin<T>(AppHost app, string optionButton) where T : Page
        {
            var landing = app.WaitForPage<AuthenticationLandingPage>();
            // The login button is matched by its text LOGIN.
            app.Run(() => Find<Button>(landing, b => b.Text == "LOGIN").SendClicked());
            var selection = app.WaitForPage<AuthenticationLoginSelectionPage>();
            app.Run(() => selection.FindByName<Button>(optionButton).SendClicked());
            return app.WaitForPage<T>();
        }

        /// <summary>The password page's reset button, then the option's button in recovery mode.</summary>
        static T OpenRecovery<T>(AppHost app, string optionButton) where T : Page
        {
            var passwordPage = app.WaitForPage<AuthenticationLoginPasswordPage>();
            // The reset button opens the same selection page, now in recovery mode.
            app.Run(() => passwordPage.FindByName<Button>("ButtonPasswordReset").SendClicked());
            var selection = app.WaitForPage<AuthenticationLoginSelectionPage>();
            app.Run(() => selection.FindByName<Button>(optionButton).SendClicked());
            return app.WaitForPage<T>();
        }

        static void EnterPassword(AppHost app, string password)
        {
            Next(app, app.WaitForPage<AuthenticationLoginPasswordPage>(), "EntryPassword", password);
            // RootPage appears only after a successful login.
            app.WaitForPage<RootPage>();
        }

        /// <summary>Types the text into the page's entry and taps its Next button.</summary>
        internal static void Next(AppHost app, Page page, string entry, string text)
        {
            // Both steps run together through app.Run, and the entry is set before Next so the
            // page reads the new text.
            app.Run(() =>
            {
                page.FindByName<Entry>(entry).Text = text;
                page.FindByName<Button>("ButtonNext").SendClicked();
            });
        }

        internal static void WaitForAlert(AppHost app, string message)
        {
            // Waits for an alert with exactly this message in Shown; the description names the
            // alert if the wait gives up.
            app.WaitUntil(() => app.Shown.Any(s => s.Item is AlertArguments a && a.Message == message), "the alert \"" + message + "\"");
        }

        internal static string CardTabNumber(AppHost app)
        {
            var root = app.WaitForPage<RootPage>();
            // The root's tabs are NavigationPages, and exactly one of them has a CardPage at its
            // root, whose CardNumber is read through app.Run.
            return app.Run(() => root.Children.OfType<NavigationPage>().Select(n => n.RootPage).OfType<CardPage>().Single().CardNumber);
        }

        /// <summary>The first T in the element's tree that matches.</summary>
        internal static T Find<T>(Element element, Func<T, bool> match) where T : Element
        {
            // Depth-first: the element itself is checked before its logical children.
            if (element is T found && match(found))
                return found;
            // Select is lazy, so FirstOrDefault stops at the first child subtree with a match;
            // with no match anywhere, null comes back.
            return ((IElementController)element).LogicalChildren.Select(child => Find(child, match)).FirstOrDefault(child => child != null);
        }
    }
}
