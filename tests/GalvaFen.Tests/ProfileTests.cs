/*
 * Drives the profile screens of the running app through AppHost. SignedIn logs the demo card in
 * with the library on one start, then restarts the app on the same files folder so it opens signed
 * in on the profile tab. Each test clicks a profile row located by its label text, edits Entry and
 * Picker controls inside app.Run, and checks the alerts in app.Shown against the card and client
 * records in the API server's state. Shown reads the personal-info fields in a fixed order so
 * whole screens compare as arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiServer;
using GalvaFen.Core;
using GalvaFen.Resources;
using GalvaFen.Views;
using Xamarin.Forms;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The profile tab, signed in as the seed's demo card: personal info, password change, log out
    /// and forget me, each from the profile row that opens it.
    /// </summary>
    public class ProfileTests : ServerTest
    {
        /// <summary>
        /// The seed's demo card. Its e-mail and password sign in with LoginWithEmail, and the card
        /// number signs in with Login.
        /// </summary>
        const string DemoCard = "2900000000017";
        const string DemoEmail = "marta.ribeiro@example.com";
        const string DemoPassword = "Galva2024";

        [Fact]
        public void PersonalInfo_ShowsTheCardData_AndSavedEditsAreReadBack()
        {
            using (var app = SignedIn(out var profile))
            {
                var page = OpenPersonalInfo(app, profile);
                // The tax number is empty, the sex picker index is 0, and the birth date appears
                // as day 12, month 04, year 1988.
                Assert.Equal(new[] { "Marta Ribeiro", DemoEmail, "1100-441", "Lisboa", "912345678", "", "0", "12", "04", "1988" }, Shown(app, page));

                // The controls are touched only inside app.Run, as with every control access in
                // these tests.
                app.Run(() =>
                {
                    page.FindByName<Entry>("EntryName").Text = "Marta R. Ribeiro";
                    page.FindByName<Entry>("EntryEmail").Text = "marta.r@example.com";
                    page.FindByName<Entry>("EntryPostalCode").Text = "4050-510";
                    page.FindByName<Entry>("EntryCity").Text = "Porto";
                    page.FindByName<Entry>("EntryTaxNumber").Text = "123456789";
                    // Picker index 2 is saved on the card as "U", as the assertion below shows.
                    page.FindByName<Picker>("EntryGender").SelectedIndex = 2;
                    // Only the day changes: 21 with the month 04 and year 1988 already shown gives
                    // 21 April 1988.
                    page.FindByName<Picker>("PickerBirthDD").SelectedItem = "21";
                    page.FindByName<Button>("btnSaveProfile").SendClicked();
                });
                // A successful save returns to the profile page.
                app.WaitForPage<ProfilePage>();

                // Alerts are recorded as title, ": ", message, then the button in brackets.
                Assert.Contains(app.Shown, s => s.Text == AppResources.PageProfileMessageTitle + ": " + AppResources.PageProfileMessageErro2 + " [OK]");
                var card = ApiHost.State.CardByCode(DemoCard);
                Assert.Equal(("Marta R. Ribeiro", "marta.r@example.com", "Porto", "123456789", "U", new DateTime(1988, 4, 21)),
                    (card.NOME, card.EMAIL, card.LOCALIDADE, card.NUMCONTR, card.SEXO, card.DATA_NASCIMENTO));
                // Reopening the page reads back the saved values. The phone was not edited and
                // stays the same.
                Assert.Equal(new[] { "Marta R. Ribeiro", "marta.r@example.com", "4050-510", "Porto", "912345678", "123456789", "2", "21", "04", "1988" },
                    Shown(app, OpenPersonalInfo(app, profile)));
            }
        }

        [Fact]
        public void PersonalInfo_EmptyEmail_OrTheEmailOfAnotherCard_IsNotSaved()
        {
            // A second card already holds this e-mail, so saving it on the demo card must clash.
            ApiHost.State.Cards.Add(new Card { COD_CARTAO = "2900000000024", AccessToken = "other", EMAIL = "rui.costa@example.com" });
            using (var app = SignedIn(out var profile))
            {
                var page = OpenPersonalInfo(app, profile);

                app.Run(() =>
                {
                    page.FindByName<Entry>("EntryEmail").Text = "";
                    page.FindByName<Button>("btnSaveProfile").SendClicked();
                });
                // An empty e-mail is caught with an "Erro" alert, not with the profile title.
                app.WaitUntil(() => app.Shown.Any(s => s.Text == "Erro: " + AppResources.PageProfileMessageErro6 + " [OK]"), "the empty e-mail alert");

                app.Run(() =>
                {
                    page.FindByName<Entry>("EntryEmail").Text = "rui.costa@example.com";
                    page.FindByName<Button>("btnSaveProfile").SendClicked();
                });
                app.WaitUntil(() => app.Shown.Any(s => s.Text == AppResources.PageProfileMessageTitle + ": " + AppResources.PageProfileMessageErro3 + " [OK]"), "the save error");

                // After both refusals the page stays open and the server keeps the original
                // e-mail.
                Assert.Same(page, app.Visible<ProfilePersonalInfoPage>());
                Assert.Equal(DemoEmail, ApiHost.State.CardByCode(DemoCard).EMAIL);
            }
        }

        [Fact]
        public void ChangePassword_Succeeds_AndTheNextLoginUsesTheNewPassword()
        {
            using (var app = SignedIn(out var profile))
            {
                var page = OpenChangePassword(app, profile);
                ChangePassword(app, page, DemoPassword, "Nova2025", "Nova2025");
                app.WaitForPage<ProfilePage>();

                Assert.Contains(app.Shown, s => s.Text == AppResources.PageChangePasswordAlert + ": " + AppResources.PageChangePasswordErrorMessage4 + " [OK]");
                // Fresh Managers log in against the server, so the new password is the one the
                // server stores.
                Assert.True(NewManager().LoyaltyManager.Login(DemoCard, "Nova2025"));
                Assert.False(NewManager().LoyaltyManager.Login(DemoCard, DemoPassword));
            }
        }

        [Fact]
        public void ChangePassword_WrongOld_SamePassword_MismatchedConfirmation_EachShowTheirMessage()
        {
            using (var app = SignedIn(out var profile))
            {
                var page = OpenChangePassword(app, profile);

                ChangePassword(app, page, "not-it", "Nova2025", "Nova2025");
                // Waiting for each alert before the next attempt keeps the three answers in order
                // for the check below.
                app.WaitUntil(() => app.Shown.Count(s => s.Kind == "alert") == 1, "the first answer");
                ChangePassword(app, page, DemoPassword, DemoPassword, DemoPassword);
                app.WaitUntil(() => app.Shown.Count(s => s.Kind == "alert") == 2, "the second answer");
                ChangePassword(app, page, DemoPassword, "Nova2025", "Nova2026");
                app.WaitUntil(() => app.Shown.Count(s => s.Kind == "alert") == 3, "the third answer");

                // A wrong old password, a new password equal to the old, and a mismatched
                // confirmation each map to their own message, in that order.
                Assert.Equal(new[] { AppResources.PageChangePasswordErrorMessage3, AppResources.PageChangePasswordErrorMessage2, AppResources.PageChangePasswordErrorMessage5 }
                    .Select(message => AppResources.PageChangePasswordAlert + ": " + message + " [OK]"),
                    app.Shown.Where(s => s.Kind == "alert").Select(s => s.Text));
                Assert.Same(page, app.Visible<ProfileChangePasswordPage>());
                // None of the three attempts changed the stored password.
                Assert.Equal(DemoPassword, ApiHost.State.CardByCode(DemoCard).Password);
            }
        }

        [Fact]
        public void Logout_ShowsTheLandingPage_AndTheNextStartToo()
        {
            // The files folder is kept so the next start reads what logging out left behind.
            string filesDir;
            using (var app = SignedIn(out var profile))
            {
                app.Run(() => Row(profile, AppResources.PageProfileEndSession).SendClicked());
                app.WaitForPage<AuthenticationLandingPage>();
                filesDir = app.FilesDir;
            }

            // Restarting on the same folder lands on the landing page and never shows RootPage, so
            // the logout persisted.
            using (var app = AppHost.Start(filesDir: filesDir))
            {
                app.WaitForPage<AuthenticationLandingPage>();
                Assert.DoesNotContain(app.Shown, s => s.Item is RootPage);
            }
        }

        [Fact]
        public void ForgetMe_Confirmed_TheServerForgetsTheCardAndTheClient()
        {
            using (var app = SignedIn(out var profile))
            {
                // No answer is set beforehand here, unlike in the "No" test below, and the forget
                // goes through.
                app.Run(() => Row(profile, AppResources.PageProfileForget).SendClicked());
                app.WaitForPage<AuthenticationLandingPage>();

                Assert.Contains(app.Shown, s => s.Kind == "alert" && s.Text.StartsWith(AppResources.RightForgotten + ": "));
                // Both the card and its client record are gone from the server, so the old e-mail
                // can no longer sign in.
                Assert.Null(ApiHost.State.CardByCode(DemoCard));
                Assert.DoesNotContain(ApiHost.State.Clients, c => c.ExternalCardID == DemoCard);
                Assert.False(NewManager().LoyaltyManager.LoginWithEmail(DemoEmail, DemoPassword));
            }
        }

        [Fact]
        public void ForgetMe_AnsweredNo_ChangesNothing()
        {
            using (var app = SignedIn(out var profile))
            {
                // The answer is queued before the click so the question finds it.
                app.Answer(AppResources.AcceptCancel);
                app.Run(() => Row(profile, AppResources.PageProfileForget).SendClicked());
                app.WaitUntil(() => app.Shown.Any(s => s.Kind == "alert"), "the question");
                // Two empty runs let any work queued after the answer finish before the checks.
                app.Run(() => { });
                app.Run(() => { });

                Assert.Same(profile, app.Visible<ProfilePage>());
                Assert.NotNull(ApiHost.State.CardByCode(DemoCard));
                Assert.Contains(ApiHost.State.Clients, c => c.ExternalCardID == DemoCard);
                // The client is still held by the running app, so the user stays signed in.
                Assert.NotNull(ApplicationManager.Instance.LoyaltyManager.Client);
            }
        }

        /// <summary>
        /// Signs the demo card in with the library on a first start, then starts the app again with
        /// that files folder and opens the profile tab.
        /// </summary>
        static AppHost SignedIn(out ProfilePage profile)
        {
            string filesDir;
            using (var first = AppHost.Start())
            {
                first.WaitForPage<AuthenticationLandingPage>();
                Assert.True(ApplicationManager.Instance.LoyaltyManager.LoginWithEmail(DemoEmail, DemoPassword));
                filesDir = first.FilesDir;
            }
            var app = AppHost.Start(filesDir: filesDir);
            var root = app.WaitForPage<RootPage>();
            // The fifth tab is the profile tab.
            app.Run(() => root.CurrentPage = root.Children[4]);
            profile = app.WaitForPage<ProfilePage>();
            return app;
        }

        static ProfilePersonalInfoPage OpenPersonalInfo(AppHost app, ProfilePage profile)
        {
            app.Run(() => Row(profile, AppResources.PageProfileData).SendClicked());
            var page = app.WaitForPage<ProfilePersonalInfoPage>();
            // The card data fills the form after the page appears, so the wait ends once the name
            // is set.
            app.WaitUntil(() => !string.IsNullOrEmpty(page.FindByName<Entry>("EntryName").Text), "the card data");
            return page;
        }

        static ProfileChangePasswordPage OpenChangePassword(AppHost app, ProfilePage profile)
        {
            app.Run(() => Row(profile, AppResources.PageProfileChangePassword).SendClicked());
            return app.WaitForPage<ProfileChangePasswordPage>();
        }

        static void ChangePassword(AppHost app, ProfileChangePasswordPage page, string old, string password, string confirmation) => app.Run(() =>
        {
            page.FindByName<Entry>("EntryOldPass").Text = old;
            page.FindByName<Entry>("EntryNewPass").Text = password;
            page.FindByName<Entry>("EntryConfirm").Text = confirmation;
            page.FindByName<Button>("BtnChangePassword").SendClicked();
        });

        /// <summary>Name, e-mail, postal code, city, phone, tax number, sex index, day, month, year.</summary>
        static string[] Shown(AppHost app, ProfilePersonalInfoPage page) => app.Run(() =>
            new[] { "EntryName", "EntryEmail", "EntryPostalCode", "EntryCity", "EntryPhoneNumber", "EntryTaxNumber" }.Select(name => page.FindByName<Entry>(name).Text)
                .Append(page.FindByName<Picker>("EntryGender").SelectedIndex.ToString())
                .Concat(new[] { "PickerBirthDD", "PickerBirthMM", "PickerBirthYY" }.Select(name => (string)page.FindByName<Picker>(name).SelectedItem))
                .ToArray());

        /// <summary>The button laid over the profile row that shows this text.</summary>
        static Button Row(ProfilePage page, string text)
        {
            // The first label with this text found in a depth-first walk of the page.
            var label = Descendants(page).OfType<Label>().First(l => l.Text == text);
            // The row's button is the only Button in the label's Grid that sits on the same row as
            // the label.
            return ((Grid)label.Parent).Children.OfType<Button>().Single(b => Grid.GetRow(b) == Grid.GetRow(label));
        }

        /// <summary>
        /// Pre-order walk: each logical child comes before its own descendants.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }
}
