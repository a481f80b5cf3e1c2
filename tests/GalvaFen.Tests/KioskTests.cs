/*
 * Drives a library Manager against the running server through four flows: a store change pushed
 * over the update socket, kiosk login by access code with its fee products on a cart, status
 * updates that stop at logout, and a configuration change broadcast to the kiosk. Server changes
 * are made by HTTP PUTs to ServerFixture.Address. Results are read from the library or straight
 * from the seed's first kiosk in ApiHost.State. Socket-driven outcomes are awaited with a
 * ManualResetEventSlim or polled by Until, each within ten seconds.
 */
using System;
using System.Net.Http;
using System.Linq;
using System.Text;
using System.Threading;
using ApiServer;
using RestaurantApp;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The update sockets and the kiosk, through the library as a caller runs them, against the
    /// server stand-in's seed (store 1 and its kiosk 1).
    /// </summary>
    public class KioskTests : ServerTest
    {
        /// <summary>
        /// The access code of the seed's kiosk 1. Other codes log in no kiosk.
        /// </summary>
        const string AccessCode = "GF-ALFAMA-K1";

        [Fact]
        public void UpdateSocket_AStoreChangedOnTheServer_ReloadsTheStoreAndRaisesStoreChanged()
        {
            var manager = NewManager();
            Assert.Equal("GalvaFen Alfama", manager.GetStore(1).entity.Name);
            var changed = new ManualResetEventSlim();
            // The handler is subscribed before connecting, so a change raised right after the
            // connect is not missed.
            manager.StoreChanged += (sender, e) => changed.Set();

            manager.ConnectWebsockets();
            // Until polls the connection status so that the PUT below is not sent before the
            // socket listens.
            Until(manager.GetWebSocketConnectionStatus);
            Put("api/store/update?storeID=1", "{\"Name\":\"GalvaFen Alfama Velha\"}");

            // The name is read as soon as the event fires, so the reload must be finished by then.
            Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("GalvaFen Alfama Velha", manager.GetStore(1).entity.Name);
            // The socket stays connected after handling the push.
            Assert.True(manager.GetWebSocketConnectionStatus());
        }

        [Fact]
        public void KioskLogin_WithItsAccessCode_SendsItsStatusUntilLogout()
        {
            var manager = NewManager();
            Assert.Null(manager.KioskLogin("GF-WRONG"));

            var kiosk = manager.KioskLogin(AccessCode);
            Assert.Equal(1, kiosk.KioskID);
            Assert.Equal("Balcão da entrada", (string)kiosk.Configuration["Name"]);
            // The tuple groups the seed's kiosk settings into one comparison: one take-away fee
            // product, one bag fee product, no restaurant fee, and unavailable products shown.
            Assert.Equal((206L, 207L, 0, true), (kiosk.TakeAwayFeeProductIds.Single(), kiosk.BagFeeProductIds.Single(), kiosk.RestaurantFeeProductIds.Count, kiosk.ConfigShowUnavailableProducts));
            Assert.Equal((3, 13), (kiosk.ProductsTemplates.Single().sectionProductsTemplateProducts.Count, (int)kiosk.KioskSuggestionFamily));
            Assert.Equal("galvafen/ads/outono-pt.png", (string)kiosk.MediaSchedules[0]["Path"]);
            // Its fee products, sold at its own store, go on a take-away cart there and only there.
            manager.GetProducts(manager.GetStore(1));
            manager.CreateCart(1);
            var cart = manager.CurrentCart;
            cart.DeliveryType = Cart.DeliveryTypeEnum.TakeAway;
            cart.Add(OrdersTests.Product(manager, 1, 101));
            cart.CheckForAutoproducts(kiosk.TakeAwayFeeProductIds, kiosk.RestaurantFeeProductIds, kiosk.BagFeeProductIds);
            // On take-away, the two fee products join the product as lines flagged DeliveryTax,
            // giving three lines for 9.90.
            Assert.Equal((3, 2, 9.90m), (cart.Lines.Count, cart.Lines.Count(l => l.DeliveryTax), cart.Total));
            cart.DeliveryType = Cart.DeliveryTypeEnum.Restaurant;
            cart.CheckForAutoproducts(kiosk.TakeAwayFeeProductIds, kiosk.RestaurantFeeProductIds, kiosk.BagFeeProductIds);
            // Switching to Restaurant and checking again drops both fee lines, since the kiosk has
            // no restaurant fee. That leaves one line for 9.50, so the two fees added 0.40.
            Assert.Equal((1, 9.50m), (cart.Lines.Count, cart.Total));
            manager.UpdateKioskStatus("{\"Printer\":\"ok\"}");
            // The server stores the sent JSON as the kiosk's Status. It is polled because it may
            // land later.
            Until(() => (string)Kiosk.Status?["Printer"] == "ok");

            manager.KioskLogout();
            manager.UpdateKioskStatus("{\"Printer\":\"out of paper\"}");
            manager.AcknowledgeWebSocketMessage(DateTime.Now, null);
            // After logout neither call may reach the server. The pause gives a stray request time
            // to land before the checks.
            Thread.Sleep(300);
            Assert.Equal("ok", (string)Kiosk.Status["Printer"]);
            // DataUpdate stays null, so the acknowledgment was not recorded either.
            Assert.Null(Kiosk.DataUpdate);
        }

        [Fact]
        public void KioskConfigurationSocket_AChangedConfiguration_ReachesTheKioskWhichAcknowledgesIt()
        {
            var manager = NewManager();
            // The configuration socket serves the logged-in kiosk.
            manager.KioskLogin(AccessCode);
            Manager.KioskConfigurationUpdateEventArgs update = null;
            var received = new ManualResetEventSlim();
            manager.KioskConfigurationUpdateBroadcasted += (sender, e) => { update = e; received.Set(); };

            manager.ConnectKioskConfigurationUpdateSocket();
            // KioskApi.OpenSockets counts server-side sockets on that endpoint, and the PUT waits
            // until one is open.
            Until(() => KioskApi.OpenSockets("UpdateKioskConfiguration") > 0);
            Put("api/kiosk/UpdateKioskConfiguration?kioskConfigurationID=1", "{\"IdleSeconds\":45}");

            Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
            // The broadcast names the store and the configuration that changed, both 1 in the
            // seed.
            Assert.Equal(1, update.StoreId);
            Assert.Equal(1, update.KioskConfigurationId);
            // The server notes the kiosk's acknowledgment in KioskConfigurationUpdate.
            Until(() => Kiosk.KioskConfigurationUpdate != null);
            Assert.Equal(45, (int)manager.KioskLogin(AccessCode).Configuration["IdleSeconds"]);
        }

        /// <summary>
        /// The seed's first kiosk, read straight from server state.
        /// </summary>
        static ApiServer.Kiosk Kiosk => ApiHost.State.Kiosks[0];

        static void Put(string path, string json)
        {
            // Result blocks until the response arrives. EnsureSuccessStatusCode throws on a
            // non-success status, which fails the test.
            using (var client = new HttpClient { BaseAddress = new Uri(ServerFixture.Address) })
                client.PutAsync(path, new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        static void Until(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            // Polls every 20 ms for up to ten seconds. The final assertion evaluates the condition
            // once more, so a timeout fails the test.
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(20);
            Assert.True(condition());
        }
    }
}
