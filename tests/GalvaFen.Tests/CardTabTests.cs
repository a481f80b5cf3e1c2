/*
 * These tests sign in through the library on a first app start, then start the app again with the
 * same files folder so that it opens on the root page already signed in, and switch to the card
 * tab. CardPage's private controls are read by name through reflection. List rows are rendered
 * through each list's own item template, so the compared texts are the ones a user would see.
 * Where a test needs a different card state, it changes the server's data before the app starts.
 * The page loads from the server in the background, so most checks wait with WaitUntil first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApiServer;
using GalvaFen.Core;
using GalvaFen.Resources;
using GalvaFen.Views;
using RestaurantApp;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The card tab, signed in as the seed's demo card: the card code and its QR, the points and
    /// savings, the vouchers, the transactions and adding an external voucher code.
    /// </summary>
    public class CardTabTests : ServerTest
    {
        /// <summary>
        /// The tests use this code to reach the card's server-side vouchers and transactions
        /// through CardByCode. The sign-in itself is by e-mail and password.
        /// </summary>
        const string DemoCard = "2900000000017";

        [Fact]
        public void Card_ShowsTheCutCardCodeItsQrThePointsAndTheSavings()
        {
            using (var app = SignedIn(out var page))
            {
                // 1280 points at 0.01 each; the purchases' value less what was paid: 5 + 6.32 + 5.
                app.WaitUntil(() => Text(Field<Label>(page, "lblPoints")) == AppResources.CardPagePoints + "12,80", "the points");
                // "C" formats with the current culture's currency, as the page does.
                app.WaitUntil(() => Text(Field<Label>(page, "lblSavings")) == AppResources.CardPageSaved + 16.32m.ToString("C"), "the savings");

                // The card number shown is the last nine characters of the 13-character DemoCard:
                // "2900000000017" gives "000000017". The QR code and the on-store label carry the
                // same shortened code.
                Assert.Equal("000000017", page.CardNumber);
                Assert.Equal("000000017", ((ZXingBarcodeImageView)Field<ContentView>(page, "barResult").Content).BarcodeValue);
                // The view tree is walked inside Run, so it is read on the main thread.
                Assert.Contains(app.Run(() => Descendants(page).OfType<Label>().Select(Text).ToList()), text => text.EndsWith(AppResources.CardPageOnStore + "000000017"));
            }
        }

        [Fact]
        public void Vouchers_ShowTheAvailableAndRedeemedOnes_MoneyOrPercentageByType()
        {
            using (var app = SignedIn(out var page))
            {
                // The Vouchers button leads to the available list and the Redeemed button to the
                // redeemed one. Afterwards only the redeemed list is visible, as the last two
                // asserts check.
                app.Run(() => Field<Button>(page, "ButtonVouchers").SendClicked());
                var available = Rows(app, Field<CollectionView>(page, "CollectionViewAvailableVouchers"));
                app.Run(() => Field<Button>(page, "ButtonRedeemedVouchers").SendClicked());
                var redeemed = Rows(app, Field<CollectionView>(page, "CollectionViewRedeemedVouchers"));

                // Value (type 1 money, else a percentage), issue date, then the expiry or the redemption date.
                var today = DateTime.Today;
                // The expected dates are offsets from today, so the seed's vouchers are dated
                // relative to the day the test runs. "f02" writes the percentage with two
                // decimals.
                Assert.Equal(new[]
                {
                    new[] { 10m.ToString("f02") + " %", Day(today.AddDays(-20)), Day(today.AddDays(10)) },
                    new[] { 5m.ToString("C"), Day(today.AddDays(-3)), Day(today.AddDays(57)) },
                }, available);
                Assert.Equal(new[]
                {
                    new[] { 10m.ToString("f02") + " %", Day(today.AddDays(-80)), Day(today.AddDays(-64)) },
                    new[] { 5m.ToString("C"), Day(today.AddDays(-330)), Day(today.AddDays(-310)) },
                }, redeemed);
                Assert.True(Field<CollectionView>(page, "CollectionViewRedeemedVouchers").IsVisible);
                Assert.False(Field<CollectionView>(page, "CollectionViewAvailableVouchers").IsVisible);
            }
        }

        [Fact]
        public void Transactions_ShowTheLastTwoYearsNewestFirst()
        {
            var card = ApiHost.State.CardByCode(DemoCard);
            // This transaction, two years and one day old, is added on the server before the app
            // starts. The expected rows leave out ID 1000, so the tab drops it for being older
            // than two years.
            card.Transactions.Add(new CardTransaction { ID = 1000, DATAHORA = DateTime.Today.AddYears(-2).AddDays(-1), LOJA = "GalvaFen Alfama", Valor_compra = 20m, Valor_pago = 20m });
            using (var app = SignedIn(out var page))
            {
                app.Run(() => Field<Button>(page, "ButtonTransactions").SendClicked());
                var rows = Rows(app, Field<CollectionView>(page, "CollectionViewTransactions"));

                // The expected rows come from the server's own list, newest first: the date, the
                // store and the value paid.
                var expected = card.Transactions.Where(t => t.ID != 1000).OrderByDescending(t => t.DATAHORA)
                    .Select(t => new[] { Day(t.DATAHORA), t.LOJA, t.Valor_pago.ToString("C") });
                Assert.Equal(expected, rows);
                // The newest row is pinned as well: three days ago, at Alfama, 37.50 paid.
                Assert.Equal(new[] { Day(DateTime.Today.AddDays(-3)), "GalvaFen Alfama", 37.5m.ToString("C") }, rows[0]);
                Assert.True(Field<StackLayout>(page, "StackLayoutTransactions").IsVisible);
            }
        }

        [Fact]
        public void VouchersAndTransactions_CardWithNone_ShowTheEmptyState()
        {
            var card = ApiHost.State.CardByCode(DemoCard);
            // Both lists are emptied on the server before the app starts, so the tab's first load
            // finds nothing.
            card.Vouchers.Clear();
            card.Transactions.Clear();
            using (var app = SignedIn(out var page))
            {
                app.Run(() => Field<Button>(page, "ButtonVouchers").SendClicked());
                // An empty list still gets an ItemsSource set, because Rows waits for it to be
                // non-null.
                Assert.Empty(Rows(app, Field<CollectionView>(page, "CollectionViewAvailableVouchers")));
                Assert.Empty(Rows(app, Field<CollectionView>(page, "CollectionViewRedeemedVouchers")));
                Assert.Contains(EmptyViewTexts(Field<CollectionView>(page, "CollectionViewAvailableVouchers")), t => t == AppResources.CardPageNoVouchers);

                app.Run(() => Field<Button>(page, "ButtonTransactions").SendClicked());
                Assert.Empty(Rows(app, Field<CollectionView>(page, "CollectionViewTransactions")));
                Assert.Contains(EmptyViewTexts(Field<CollectionView>(page, "CollectionViewTransactions")), t => t == AppResources.CardPageEmptyTransaction);
            }
        }

        [Fact]
        public void AddVoucherCode_ValidCode_AddsTheVoucherAndTheListReloads()
        {
            using (var app = SignedIn(out var page))
            {
                // Entered on the card view; the voucher lists load only once it is added.
                var list = Field<CollectionView>(page, "CollectionViewAvailableVouchers");
                // The code is entered with spaces around it and is still accepted.
                EnterCode(app, page, " BEMVINDO5 ");
                app.WaitUntil(() => app.Shown.Any(s => s.Kind == "alert"), "the answer");
                app.WaitUntil(() => list.ItemsSource != null, "the list to reload");

                // Shown renders an alert as title, ": ", message, then its buttons in brackets.
                // There is one OK button here.
                Assert.Equal(AppResources.AddVoucher + ": " + AppResources.AddVoucherOK + " [OK]", app.Shown.Single(s => s.Kind == "alert").Text);
                // The added voucher is worth 5, dated today and valid for 90 days. The count of
                // three is the two available seed vouchers plus the new one.
                Assert.Contains(list.ItemsSource.Cast<ClientVoucher>(), v => v.VALOR == 5m && v.DATA.Date == DateTime.Today && v.DATA_VALIDADE == DateTime.Today.AddDays(90));
                Assert.Equal(3, list.ItemsSource.Cast<ClientVoucher>().Count());
                // The entry is emptied after a successful add.
                Assert.Equal("", Field<Entry>(page, "entryVoucherCode").Text);
            }
        }

        [Fact]
        public void AddVoucherCode_SameCodeTwice_UnknownCode_EmptyField_AreRefused()
        {
            using (var app = SignedIn(out var page))
            {
                var vouchers = ApiHost.State.CardByCode(DemoCard).Vouchers;

                // The first entry of this code is accepted and the second refused. The unknown
                // code is refused too, so only one voucher is added: the card's 4 seed vouchers (2
                // available, 2 redeemed) become 5.
                EnterCode(app, page, "GF-7QK2-M9TD");
                app.WaitUntil(() => app.Shown.Count(s => s.Kind == "alert") == 1, "the first answer");
                EnterCode(app, page, "GF-7QK2-M9TD");
                app.WaitUntil(() => app.Shown.Count(s => s.Kind == "alert") == 2, "the second answer");
                EnterCode(app, page, "NAOEXISTE");
                app.WaitUntil(() => app.Shown.Count(s => s.Kind == "alert") == 3, "the third answer");
                Assert.Equal(new[] { AppResources.AddVoucherOK, AppResources.AddVoucherError, AppResources.AddVoucherError }
                    .Select(message => AppResources.AddVoucher + ": " + message + " [OK]"),
                    app.Shown.Where(s => s.Kind == "alert").Select(s => s.Text));
                Assert.Equal(5, vouchers.Count);

                EnterCode(app, page, "");
                // This empty action is posted after anything the Completed handler queued on the
                // main thread, so that work has run before the counts are read.
                app.Run(() => { });
                // An empty code raises no alert, leaves the loading view hidden and adds nothing
                // on the server.
                Assert.Equal(3, app.Shown.Count(s => s.Kind == "alert"));
                Assert.False(Field<LoadingView>(page, "LoadingView").IsVisible);
                Assert.Equal(5, vouchers.Count);
            }
        }

        /// <summary>
        /// Signs the demo card in with the library on a first start, then starts the app again with
        /// that files folder: the root page, built with the card tab.
        /// </summary>
        static AppHost SignedIn(out CardPage page)
        {
            string filesDir;
            // The first start is disposed before the second one, which stops its main thread. The
            // second start then clears the app's statics as a new process would.
            using (var first = AppHost.Start())
            {
                first.WaitForPage<AuthenticationLandingPage>();
                // LoginWithEmail saves the sign-in in this start's files folder, where the key
                // chain lives.
                Assert.True(ApplicationManager.Instance.LoyaltyManager.LoginWithEmail("marta.ribeiro@example.com", "Galva2024"));
                filesDir = first.FilesDir;
            }
            // With the same files folder, the app finds the saved sign-in and goes to RootPage.
            var app = AppHost.Start(filesDir: filesDir);
            var root = app.WaitForPage<RootPage>();
            // Children[2] is the tab that holds CardPage, as the wait on the next line relies on.
            app.Run(() => root.CurrentPage = root.Children[2]);
            page = app.WaitForPage<CardPage>();
            return app;
        }

        /// <summary>
        /// Setting Text and raising Completed on the main thread acts like typing the code and
        /// pressing return.
        /// </summary>
        static void EnterCode(AppHost app, CardPage page, string code) => app.Run(() =>
        {
            var entry = Field<Entry>(page, "entryVoucherCode");
            entry.Text = code;
            entry.SendCompleted();
        });

        /// <summary>The texts of each row as the list's item template shows it, once the list is loaded.</summary>
        static List<string[]> Rows(AppHost app, CollectionView list)
        {
            app.WaitUntil(() => list.ItemsSource != null, "the list to load");
            return app.Run(() => list.ItemsSource.Cast<object>().Select(item =>
            {
                // A new row is built from the template for each item and bound to it. Its labels
                // are then read in tree order.
                var row = (View)list.ItemTemplate.CreateContent();
                row.BindingContext = item;
                return Descendants(row).OfType<Label>().Select(Text).ToArray();
            }).ToList());
        }

        /// <summary>
        /// The list's EmptyView is a view here, and its labels carry the empty-state message.
        /// </summary>
        static IEnumerable<string> EmptyViewTexts(CollectionView list) =>
            Descendants((Element)list.EmptyView).OfType<Label>().Select(Text);

        /// <summary>
        /// FormattedText is used when it is set; otherwise the label's Text is used.
        /// </summary>
        static string Text(Label label) => label.FormattedText?.ToString() ?? label.Text;

        /// <summary>
        /// "d" is the current culture's short date, the same format the rows are compared against.
        /// </summary>
        static string Day(DateTime date) => date.ToString("d");

        /// <summary>
        /// The walk is depth-first and pre-order over LogicalChildren, so a parent comes before its
        /// children and siblings keep their order.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>
        /// Reads a private instance field of CardPage by the control's name.
        /// </summary>
        static T Field<T>(CardPage page, string name) =>
            (T)typeof(CardPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
    }
}
