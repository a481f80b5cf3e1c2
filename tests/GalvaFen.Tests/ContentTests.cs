/*
 * Drives the signed-in app through its tabs and checks each page against the seed state the server
 * holds in ApiServer.ApiHost.State, so expectations follow the seed and the current language
 * rather than fixed text. Every test begins with StartSignedIn, which signs in on one app start
 * and then starts again on the same files directory so that the saved card opens RootPage. Actions
 * go through app.Run and waits through app.WaitUntil. Outgoing device calls are read back as
 * strings from DeviceRequests.Made, and dialogs from app.Shown. ClickItemButton and All reach
 * controls that exist only in list templates or sit outside the logical tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvaFen.Core;
using GalvaFen.Models;
using GalvaFen.Resources;
using GalvaFen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The content tabs of a signed-in user: news, restaurants, notifications, a notification
    /// pending at the start, and the legal texts of the profile tab.
    /// </summary>
    public class ContentTests : ServerTest
    {
        [Fact]
        public void News_ListsTheServersNewsAndSavings_OpensOneAndSharesItsText()
        {
            using (var app = StartSignedIn())
            {
                // The carousel and the savings card fill separately, so the wait covers both
                // before anything is compared.
                var page = app.WaitForPage<NewsPage>();
                var carousel = page.FindByName<CarouselView>("CarouselViewNews");
                app.WaitUntil(() => carousel.ItemsSource != null && page.CardSavings != null, "the news and the savings");

                // News are the CMS entries whose ParentId is 1. The comparisons below go by
                // position, so the page must keep the seed's order.
                var expected = ApiServer.ApiHost.State.Cms.Where(c => c.ParentId == 1).ToList();
                // Each entry has texts per locale, and reading the app's current locale makes the
                // test hold in whichever language it runs.
                var locale = ApplicationManager.Instance.CurrentLanguage.Locale;
                var news = carousel.ItemsSource.Cast<NewsModel>().ToList();
                Assert.Equal(expected.Select(c => c.Texts[locale].Title), news.Select(n => n.Title));
                Assert.Equal(expected.Select(c => c.Texts[locale].Summary), news.Select(n => n.Summary));
                Assert.Equal("https://res.cloudinary.com/YOUR_CLOUD_NAME/image/upload/c_fit/q_auto,f_auto/galvafen/news/menu-outono.jpg", news[0].ImageUrl);
                // The seed's transactions paid 16.32 less than their value.
                Assert.Equal("16,32 €", app.Run(() => page.FindByName<Span>("SpanSavingsValue").Text));

                // The news item's own (text-less) button.
                ClickItemButton(app, carousel.ItemTemplate, news[1], null);
                // The template-built item had news[1] as its binding context, so the pushed
                // details page belongs to the second entry.
                var details = app.WaitForPage<NewsDetailsPage>();
                // The details show the entry's full Content as HTML in the page's only WebView,
                // not the Summary listed in the carousel.
                Assert.Equal(expected[1].Texts[locale].Content, ((HtmlWebViewSource)All<WebView>(details).Single().Source).Html);

                // The page's single ImageButton is the share button, and SendClicked through
                // IButtonController raises its click.
                app.Run(() => ((IButtonController)All<ImageButton>(details).Single()).SendClicked());
                // Sharing completes asynchronously, so the test waits for a recorded device
                // request before comparing.
                app.WaitUntil(() => DeviceRequests.Made.Any(), "the share request");
                // The shared text is the title, a colon and the content with only <p> and </p>
                // removed: a content of <p>Abc</p> ends in ": Abc". Single also requires that no
                // other device call was made.
                Assert.Equal("Share.RequestAsync " + news[1].Title + ": " + expected[1].Texts[locale].Content.Replace("<p>", "").Replace("</p>", ""),
                    DeviceRequests.Made.Single());
            }
        }

        [Fact]
        public void Restaurants_ListsTheStoresInOrderWithTodaysStatus_OpensTheConceptAndTheContactsActions()
        {
            using (var app = StartSignedIn())
            {
                // Children[1] is the second tab, and setting CurrentPage switches to it.
                var root = app.Visible<RootPage>();
                app.Run(() => root.CurrentPage = root.Children[1]);
                var page = app.WaitForPage<RestaurantsPage>();
                var list = page.FindByName<CollectionView>("CollectionViewRestaurants");
                // The list binds its stores only after they load, so a null ItemsSource means not
                // yet ready.
                app.WaitUntil(() => list.ItemsSource != null, "the restaurants");

                var restaurants = list.ItemsSource.Cast<RestaurantModel>().ToList();
                // The stores must come in this exact order, because the assertions below index
                // into it.
                Assert.Equal(new[] { "GalvaFen Alfama", "GalvaFen Ribeira", "GalvaFen Noite" }, restaurants.Select(r => r.Name));
                // Alfama opens 08h-24h every day, Noite 20h-08h.
                var hour = DateTime.Now.Hour;
                // Status follows the local clock, so the expectation is computed from the same
                // hour. At 21h both the first and third stores are open, at 7h only the third is,
                // and at 15h only the first.
                Assert.Equal(hour >= 8 ? AppResources.StoreOpen : AppResources.StoreClose, restaurants[0].Status);
                Assert.Equal(hour >= 20 || hour < 8 ? AppResources.StoreOpen : AppResources.StoreClose, restaurants[2].Status);
                // The second store has a split day. CurrentSchedule writes each range as start,
                // the localized LabelTo word and end, and joins the two ranges with " - ".
                Assert.Equal("12h " + AppResources.LabelTo + " 15h - 19h " + AppResources.LabelTo + " 23h", restaurants[1].CurrentSchedule);
                // A store without its store part has no id, so its button opens nothing.
                ClickItemButton(app, list.ItemTemplate, new RestaurantModel(new RestaurantApp.Model.StoreObject()), AppResources.PageConcept);

                // The concept page of the second store, through its own button.
                ClickItemButton(app, list.ItemTemplate, restaurants[1], AppResources.PageConcept);
                var concept = app.WaitForPage<RestaurantConceptPage>();
                var languageId = ApplicationManager.Instance.CurrentLanguage.LanguageID;
                // The concept text is the StoreContent row for store 2 in the app's language.
                // Single fails if the seed holds none or several.
                var content = ApiServer.ApiHost.State.StoreContent.Single(c => c.StoreID == 2 && c.LanguageID == languageId).Content;
                Assert.Equal(content, concept.Model.CMSContent);
                // The page shows in its WebView the same HTML its model holds.
                Assert.Equal(content, ((HtmlWebViewSource)concept.FindByName<WebView>("webteste").Source).Html);
                // Pops back to the restaurants tab before the same store's contacts button is
                // clicked.
                app.Run(() => concept.Navigation.PopAsync());

                ClickItemButton(app, list.ItemTemplate, restaurants[1], AppResources.PageContactTitle);
                var contacts = app.WaitForPage<RestaurantContactsPage>();
                Assert.Equal("Cais da Ribeira 22", contacts.Model.Address);
                var map = contacts.FindByName<Xamarin.Forms.Maps.Map>("MapLocation");
                // Exact double equality means the page passes the seed's coordinates through
                // unchanged as the map's center.
                Assert.Equal(41.1407, map.VisibleRegion.Center.Latitude);
                Assert.Equal(-8.6131, map.VisibleRegion.Center.Longitude);

                app.Run(() =>
                {
                    // Tap recognizers are not logical children, which is why All adds them. Each
                    // one is fired with a null sender.
                    foreach (var tap in All<TapGestureRecognizer>(contacts))
                        tap.SendTapped(null);
                    ((IButtonController)All<ImageButton>(contacts).Single()).SendClicked();
                });
                // Each action records one device request, and all five must arrive before the list
                // is compared.
                app.WaitUntil(() => DeviceRequests.Made.Count == 5, "the five contact actions");
                // The comparison is in order, so the requests must be recorded in the order the
                // taps and then the image button fired them.
                Assert.Equal(new[]
                {
                    "Launcher.TryOpenAsync https://wa.me/+351932081520",
                    "PhoneDialer.Open 222081520",
                    "Browser.OpenAsync https://galvafen.example/ribeira",
                    "Browser.OpenAsync https://galvafen.example/ribeira/reservas",
                    "Map.OpenAsync 41.1407,-8.6131 GalvaFen Ribeira Driving",
                }, DeviceRequests.Made);
            }
        }

        [Fact]
        public void Notifications_ListsTheInboxMessages_ATapShowsTheMessageInAPopupThatItsButtonCloses()
        {
            using (var app = StartSignedIn())
            {
                var root = app.Visible<RootPage>();
                // Children[3] is the fourth tab, the notifications.
                app.Run(() => root.CurrentPage = root.Children[3]);
                var page = app.WaitForPage<NotificationsPage>();
                var list = page.FindByName<ListView>("ListViewNotifications");
                app.WaitUntil(() => list.ItemsSource != null, "the messages");

                var languageId = ApplicationManager.Instance.CurrentLanguage.LanguageID;
                // The list must show the inbox messages of the current language, newest first.
                var expected = ApiServer.ApiHost.State.InboxMessages.Where(m => m.LanguageID == languageId).OrderByDescending(m => m.Date).ToList();
                var messages = list.ItemsSource.Cast<NotificationModel>().ToList();
                Assert.Equal(expected.Select(m => m.Title), messages.Select(m => m.MessageTitle));
                Assert.Equal(expected.Select(m => m.Message), messages.Select(m => m.Message));

                // Taps the second row, with no cell given.
                app.Run(() => list.NotifyRowTapped(1, null));
                var popup = WaitForPopup(app);
                // The recorded popup text is its view type followed by title, message and close
                // label, each separated by " | ".
                Assert.Equal("PopUpView: " + messages[1].MessageTitle + " | " + messages[1].Message + " | Fechar", popup.Text);

                app.Run(() => ((PopUpView)popup.Item).FindByName<Button>("ButtonClose").SendClicked());
                // Dismissal is recorded as its own entry pointing at the same popup view.
                Assert.Contains(app.Shown, s => s.Kind == "dialog dismissed" && s.Item == popup.Item);
            }
        }

        [Theory]
        [InlineData("Olá", "Uma notificação")]
        [InlineData(null, "Uma notificação")]
        public void PendingNotification_StartedWithItsExtras_ShowsThePopupWhenTheNewsTabAppears(string title, string message)
        {
            // The extras mimic a launch from a notification: the title is optional and the message
            // is always set.
            var extras = new Dictionary<string, string>();
            if (title != null)
                extras["title"] = title;
            extras["message"] = message;

            // The extras go only to the second start, the one that opens RootPage.
            using (var app = StartSignedIn(extras))
            {
                app.WaitForPage<NewsPage>();
                var popup = WaitForPopup(app);

                // Without a title, the title segment and its separator are left out, so the null
                // case expects "PopUpView: Uma notificação | Fechar".
                Assert.Equal("PopUpView: " + (title == null ? "" : title + " | ") + message + " | Fechar", popup.Text);
                // Exactly one dialog may be shown, so the pending notification appears once.
                Assert.Single(app.Shown, s => s.Kind == "dialog");
            }
        }

        [Fact]
        public void PendingNotification_StartedWithoutExtras_ShowsNoPopup()
        {
            using (var app = StartSignedIn())
            {
                var page = app.WaitForPage<NewsPage>();
                // Waiting for the news to load gives the start time to show a popup if one were
                // pending, before checking that none was.
                app.WaitUntil(() => page.FindByName<CarouselView>("CarouselViewNews").ItemsSource != null, "the news");

                Assert.DoesNotContain(app.Shown, s => s.Kind == "dialog");
            }
        }

        [Fact]
        public void LegalTexts_PrivacyPolicyAndUsageTermsShowTheirOwnTextFromTheServer()
        {
            using (var app = StartSignedIn())
            {
                var root = app.Visible<RootPage>();
                // Children[4] is the fifth tab, the profile.
                app.Run(() => root.CurrentPage = root.Children[4]);
                var profile = app.WaitForPage<ProfilePage>();
                var locale = ApplicationManager.Instance.CurrentLanguage.Locale;

                // The legal-text buttons are told apart only by grid row: row 5 opens the privacy
                // policy and row 6 the usage terms. Moving them in the layout breaks this lookup.
                app.Run(() => All<Button>(profile).Single(b => Grid.GetRow(b) == 5).SendClicked());
                var privacy = app.WaitForPage<ProfilePrivacyPolicyPage>();
                var privacyView = privacy.FindByName<WebView>("LabelContent");
                // The page sets its Source after loading the text, so a null Source means not yet
                // loaded.
                app.WaitUntil(() => privacyView.Source != null, "the privacy policy");
                // CMS entry 2 holds the privacy policy and entry 3 the usage terms, each per
                // locale.
                Assert.Equal(ApiServer.ApiHost.State.Cms.Single(c => c.Id == 2).Texts[locale].Content, ((HtmlWebViewSource)privacyView.Source).Html);
                // Pops back so the profile's buttons are current again.
                app.Run(() => privacy.Navigation.PopAsync());

                app.Run(() => All<Button>(profile).Single(b => Grid.GetRow(b) == 6).SendClicked());
                var terms = app.WaitForPage<ProfileUsageTermsPage>();
                var termsView = terms.FindByName<WebView>("LabelContent");
                app.WaitUntil(() => termsView.Source != null, "the usage terms");
                Assert.Equal(ApiServer.ApiHost.State.Cms.Single(c => c.Id == 3).Texts[locale].Content, ((HtmlWebViewSource)termsView.Source).Html);
            }
        }

        /// <summary>
        /// These credentials must match a user in the server's seed.
        /// </summary>
        const string DemoEmail = "marta.ribeiro@example.com";
        const string DemoPassword = "Galva2024";

        /// <summary>
        /// Starts the app with a card saved by an earlier sign-in, so it opens the root page.
        /// </summary>
        static AppHost StartSignedIn(IDictionary<string, string> extras = null)
        {
            string filesDir;
            // The first start runs on a fresh files directory and lands on the landing page.
            // Disposing it leaves the saved card in that directory.
            using (var first = AppHost.Start())
            {
                first.WaitForPage<AuthenticationLandingPage>();
                // Signing in through ApplicationManager stores the card that the second start
                // reads.
                Assert.True(ApplicationManager.Instance.LoyaltyManager.LoginWithEmail(DemoEmail, DemoPassword));
                filesDir = first.FilesDir;
            }
            // Starting again on the same files directory, with optional launch extras, finds the
            // saved card. The caller owns and disposes the returned host.
            var app = AppHost.Start(extras, filesDir);
            app.WaitForPage<RootPage>();
            return app;
        }

        /// <summary>Waits for the phone to show a popup dialog, and gives what it showed.</summary>
        static Phone.Shown WaitForPopup(AppHost app)
        {
            // Only dialogs whose item is a PopUpView count, and other dialogs are ignored.
            app.WaitUntil(() => app.Shown.Any(s => s.Kind == "dialog" && s.Item is PopUpView), "a popup");
            // First gives the earliest such popup when several were shown.
            return app.Shown.First(s => s.Kind == "dialog" && s.Item is PopUpView);
        }

        /// <summary>Clicks the button with this text in the list item the template builds for the item.</summary>
        static void ClickItemButton(AppHost app, DataTemplate template, object item, string text)
        {
            app.Run(() =>
            {
                // A fresh view is built from the template and bound to the item without joining
                // any page. The click then reaches whatever the template's button is wired to,
                // with that item as context.
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                // Single fails unless exactly one button has the text. A null text picks the one
                // button without text.
                All<Button>(view).Single(b => b.Text == text).SendClicked();
            });
        }

        /// <summary>Every T in the element's tree, and the gesture recognizers of its views and spans.</summary>
        static IEnumerable<T> All<T>(Element element) where T : Element
        {
            // LogicalChildren leaves out gesture recognizers and a label's spans, so those are
            // added next.
            var children = ((IElementController)element).LogicalChildren.AsEnumerable();
            if (element is View view)
                children = children.Concat(view.GestureRecognizers.OfType<Element>());
            if (element is Label label && label.FormattedText != null)
                children = children.Concat(label.FormattedText.Spans);
            if (element is Span span)
                children = children.Concat(span.GestureRecognizers.OfType<Element>());
            // The walk is depth-first, with each element before its descendants. For example, a
            // label whose two spans each carry a tap recognizer yields both recognizers in span
            // order.
            return (element is T found ? new[] { found } : Enumerable.Empty<T>()).Concat(children.SelectMany(All<T>));
        }
    }
}
