/*
 * UI tests that drive the registration pages of a started app, then check what the test API server
 * recorded. Each test opens the flow through OpenRegistration and types the validation code read
 * from the server's ValidationCodes under a "phone:" or "email:" key. It then runs FillProfile and
 * AcceptTerms and reads the new card from Server.Cards. The error tests stop at the page that
 * raises the alert and check that it is still the one shown. Next, Find, WaitForAlert and
 * CardTabNumber come from SignInTests through the static using, and all UI work goes through
 * app.Run.
 */
using System.Linq;
using GalvaFen.Core;
using GalvaFen.Resources;
using GalvaFen.Views;
using Xamarin.Forms;
using Xunit;
using static GalvaFen.Tests.SignInTests;

namespace GalvaFen.Tests
{
    /// <summary>
    /// Registering from the landing page by phone (SMS code) or by e-mail (e-mail code): the code
    /// page, the profile page, the terms page, then the signed-in app with the new card.
    /// </summary>
    public class RegistrationTests : ServerTest
    {
        /// <summary>
        /// No seeded card has the New phone or e-mail, while the Demo ones belong to a seeded card,
        /// which the error tests rely on.
        /// </summary>
        const string NewPhone = "961234567";
        const string NewEmail = "rui.costa@example.com";
        const string DemoPhone = "912345678";
        const string DemoEmail = "marta.ribeiro@example.com";

        /// <summary>
        /// Read anew on each use rather than cached.
        /// </summary>
        static ApiServer.State Server => ApiServer.ApiHost.State;

        [Fact]
        public void RegisterByPhone_ResentCodeProfileAndTerms_SignsInWithTheNewCard()
        {
            using (var app = AppHost.Start())
            {
                Next(app, OpenRegistration<AuthenticationRegistrationPhoneNumberPage>(app, "ButtonPhoneNumber"), "EntryPhoneNumber", NewPhone);
                var codePage = app.WaitForPage<AuthenticationRegistrationValidationCodePage>();
                var sent = Server.ValidationCodes["phone:" + NewPhone];
                var loading = codePage.FindByName<LoadingView>("LoadingView");
                app.Run(() => codePage.FindByName<Button>("ButtonResend").SendClicked());
                // The loading view hides when the resend finishes; waiting for that ensures the
                // server holds the resent code before it is read.
                app.WaitUntil(() => app.Run(() => !loading.IsVisible), "the code to be sent again");
                var resent = Server.ValidationCodes["phone:" + NewPhone];
                // Typing the code the server holds now moves the flow on to the profile page.
                Next(app, codePage, "EntryValidationCode", resent);

                // Opened by phone, the profile page asks for the e-mail, and the dial code stays
                // at its default.
                FillProfile(app, NewEmail, null);
                AcceptTerms(app);

                var card = Server.Cards.Single(c => c.TELEFONE == NewPhone);
                // The birth date picked as 03, 05 and 1990 comes back as 1990-05-03.
                Assert.Equal(("Rui Costa", NewEmail, "1990-05-03"), (card.NOME, card.EMAIL, card.DATA_NASCIMENTO?.ToString("yyyy-MM-dd")));
                // The new card is also linked to a client through ExternalCardID.
                Assert.Contains(Server.Clients, c => c.ExternalCardID == card.COD_CARTAO);
                // The app is signed in with the new card, not merely showing it.
                Assert.Equal(card.COD_CARTAO, ApplicationManager.Instance.LoyaltyManager.Client.CodCartao);
                // The card tab shows the last nine digits of the card code.
                Assert.Equal(card.COD_CARTAO.Substring(card.COD_CARTAO.Length - 9), CardTabNumber(app));
            }
        }

        [Fact]
        public void RegisterByEmail_WithAPhoneOfAnotherCountry_SignsInWithTheNewCard()
        {
            using (var app = AppHost.Start())
            {
                Next(app, OpenRegistration<AuthenticationRegistrationEmailPage>(app, "ButtonEmail"), "EntryEmail", NewEmail);
                var codePage = app.WaitForPage<AuthenticationRegistrationValidationCodePage>();
                Next(app, codePage, "EntryValidationCode", Server.ValidationCodes["email:" + NewEmail]);

                // Opened by e-mail, the profile page asks for the phone, and the United Kingdom's
                // dial code is chosen from the sheet.
                FillProfile(app, null, "Reino Unido (+44)");
                AcceptTerms(app);

                var card = Server.Cards.Single(c => c.EMAIL == NewEmail);
                // The phone is stored without its dial code, which goes in its own field as 44.
                Assert.Equal((NewPhone, "44"), (card.TELEFONE, card.INDICATIVO_PAIS));
                Assert.Equal(card.COD_CARTAO.Substring(card.COD_CARTAO.Length - 9), CardTabNumber(app));
            }
        }

        [Fact]
        public void ProfilePage_NumberThatACardHasInAnotherCountry_MovesOnToTheTerms()
        {
            // A card in Portugal has the number given here with the United Kingdom's code.
            Server.Cards.Single(c => c.TELEFONE == DemoPhone).TELEFONE = NewPhone;
            // The change to the seed is made before the app starts, and the next test's reset
            // undoes it.
            using (var app = AppHost.Start())
            {
                Next(app, OpenRegistration<AuthenticationRegistrationEmailPage>(app, "ButtonEmail"), "EntryEmail", NewEmail);
                Next(app, app.WaitForPage<AuthenticationRegistrationValidationCodePage>(), "EntryValidationCode", Server.ValidationCodes["email:" + NewEmail]);

                // The same number under another dial code is not taken as used, so the terms page
                // follows.
                FillProfile(app, null, "Reino Unido (+44)");

                // Reaching the terms page is the whole check; nothing is accepted.
                app.WaitForPage<AuthenticationRegistrationTermsAndConditionsPage>();
            }
        }

        [Fact]
        public void CodePage_WrongCode_ShowsTheErrorAndStays()
        {
            using (var app = AppHost.Start())
            {
                Next(app, OpenRegistration<AuthenticationRegistrationPhoneNumberPage>(app, "ButtonPhoneNumber"), "EntryPhoneNumber", NewPhone);
                var codePage = app.WaitForPage<AuthenticationRegistrationValidationCodePage>();
                // Picks whichever of two fixed codes differs from the one sent, so the code typed
                // is always wrong.
                var wrong = Server.ValidationCodes["phone:" + NewPhone] == "1234" ? "4321" : "1234";

                Next(app, codePage, "EntryValidationCode", wrong);

                WaitForAlert(app, AppResources.RegistrationErrorCodeValidation);
                // Assert.Same checks that the same page instance is still shown, rather than a new
                // code page pushed after the error.
                Assert.Same(codePage, app.Visible<AuthenticationRegistrationValidationCodePage>());
            }
        }

        [Fact]
        public void PhonePage_NumberThatHasAnAccount_IsToldSo()
        {
            using (var app = AppHost.Start())
            {
                var phonePage = OpenRegistration<AuthenticationRegistrationPhoneNumberPage>(app, "ButtonPhoneNumber");
                // The dial code sheet dismissed with the back button keeps the code.
                app.Answer(null);
                // The dial code button is the button with no text, found by searching the page's
                // tree.
                app.Run(() => Find<Button>(phonePage, b => b.Text == null).SendClicked());
                app.Run(() => { });
                // +351 is the default, so the dismissed sheet changed nothing.
                Assert.Equal("+351", app.Run(() => phonePage.FindByName<Label>("LabelPhoneNumberIndicative").Text));

                Next(app, phonePage, "EntryPhoneNumber", DemoPhone);

                // The demo phone already has a card, so the page stops with the used-number alert.
                WaitForAlert(app, AppResources.PhoneRegistrationErrorUsed);
                Assert.Same(phonePage, app.Visible<AuthenticationRegistrationPhoneNumberPage>());
            }
        }

        [Fact]
        public void EmailPage_AddressThatHasAnAccount_IsToldSo()
        {
            using (var app = AppHost.Start())
            {
                var emailPage = OpenRegistration<AuthenticationRegistrationEmailPage>(app, "ButtonEmail");

                // The demo e-mail belongs to a seeded card.
                Next(app, emailPage, "EntryEmail", DemoEmail);

                WaitForAlert(app, AppResources.EmailRegistrationErrorUsed);
                Assert.Same(emailPage, app.Visible<AuthenticationRegistrationEmailPage>());
            }
        }

        [Fact]
        public void ProfilePage_EmailThatHasACard_IsToldSoAndNoCardIsMade()
        {
            using (var app = AppHost.Start())
            {
                Next(app, OpenRegistration<AuthenticationRegistrationPhoneNumberPage>(app, "ButtonPhoneNumber"), "EntryPhoneNumber", NewPhone);
                var codePage = app.WaitForPage<AuthenticationRegistrationValidationCodePage>();
                Next(app, codePage, "EntryValidationCode", Server.ValidationCodes["phone:" + NewPhone]);

                // The e-mail is checked only at the profile step, after the phone's code has
                // passed.
                var profile = FillProfile(app, DemoEmail, null);

                WaitForAlert(app, AppResources.EmailRegistrationErrorUsed);
                Assert.Same(profile, app.Visible<AuthenticationRegistrationProfilePage>());
                // No card is made for the phone once the e-mail is refused.
                Assert.DoesNotContain(Server.Cards, c => c.TELEFONE == NewPhone);
            }
        }

        /// <summary>Landing page, the registration button, then the option's button: the page it opens.</summary>
        static T OpenRegistration<T>(AppHost app, string optionButton) where T : Page
        {
            var landing = app.WaitForPage<AuthenticationLandingPage>();
            // The registration button is found by its resource text rather than by name.
            app.Run(() => Find<Button>(landing, b => b.Text == AppResources.LabelRegistraton).SendClicked());
            var selection = app.WaitForPage<AuthenticationRegistrationSelectionPage>();
            app.Run(() => selection.FindByName<Button>(optionButton).SendClicked());
            // Waits for the option's page and returns it typed, so callers can reach its named
            // controls.
            return app.WaitForPage<T>();
        }

        /// <summary>
        /// Fills the profile page (the e-mail or the phone the page was not opened with, and the
        /// dial code when one is given) and taps its button.
        /// </summary>
        static AuthenticationRegistrationProfilePage FillProfile(AppHost app, string email, string dialCode)
        {
            var page = app.WaitForPage<AuthenticationRegistrationProfilePage>();
            T Named<T>(string name) where T : Element => page.FindByName<T>(name);
            // The pickers are filled after the page shows. A SelectedItem not yet in Items selects
            // nothing, so this waits for the year's 100 items and the gender's 3.
            app.WaitUntil(() => app.Run(() => Named<Picker>("PickerBirthYY").Items.Count == 100 && Named<Picker>("EntryGender").Items.Count == 3), "the pickers' items");
            if (dialCode != null)
            {
                // The answer is given before the tap that opens the dial code sheet, and the wait
                // below lasts until the label leaves its default +351.
                app.Answer(dialCode);
                app.Run(() => Named<Button>("ButtonDialCode").SendClicked());
                app.WaitUntil(() => app.Run(() => Named<Label>("LabelPhoneNumberIndicative").Text) != "+351", "the dial code");
            }
            app.Run(() =>
            {
                Named<Entry>("EntryName").Text = "Rui Costa";
                // Only the contact the page was not opened with is typed: the given e-mail, or
                // else NewPhone.
                if (email != null)
                    Named<Entry>("EntryEmail").Text = email;
                else
                    Named<Entry>("EntryPhoneNumber").Text = NewPhone;
                Named<Picker>("PickerBirthDD").SelectedItem = "03";
                Named<Picker>("PickerBirthMM").SelectedItem = "05";
                Named<Picker>("PickerBirthYY").SelectedItem = "1990";
                Named<Entry>("EntryCity").Text = "Porto";
                Named<Entry>("EntryPostalCode").Text = "4000-001";
                Named<Entry>("EntryTaxNumber").Text = "123456789";
                // Gender is set by index, as the second of the picker's three items.
                Named<Picker>("EntryGender").SelectedIndex = 1;
                Named<Entry>("EntryPassword").Text = "Segredo1";
                Named<Entry>("EntryPasswordConfirmation").Text = "Segredo1";
                // Raises Completed on the confirmation, as the keyboard's return key would, before
                // Next is tapped.
                Named<Entry>("EntryPasswordConfirmation").SendCompleted();
                Named<Button>("ButtonNext").SendClicked();
            });
            // Returned so the error tests can check that the same page is still shown.
            return page;
        }

        /// <summary>Ticks the privacy policy on the terms page, confirms, and waits for the app.</summary>
        static void AcceptTerms(AppHost app)
        {
            var terms = app.WaitForPage<AuthenticationRegistrationTermsAndConditionsPage>();
            app.Run(() =>
            {
                terms.FindByName<CheckBox>("CheckBoxPrivacyPolicy").IsChecked = true;
                terms.FindByName<Button>("ButtonConfirm").SendClicked();
            });
            // RootPage appears once the card is made and the app is signed in.
            app.WaitForPage<RootPage>();
        }
    }
}
