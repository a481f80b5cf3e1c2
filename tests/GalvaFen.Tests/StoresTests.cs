using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp.GoogleMapPlaceAPI;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The library's store calls beyond the app's own, made as a caller of the Manager makes them,
    /// against the server stand-in's three seeded stores (Alfama in Lisbon, Ribeira in Porto,
    /// Noite in Coimbra).
    /// </summary>
    public class StoresTests : ServerTest
    {
        /// <summary>
        /// This is the centre for the radius searches. With the default radius only Alfama is
        /// found, and with a radius of 400 all three stores are found.
        /// </summary>
        static readonly Location Lisbon = new Location { lat = 38.72, lng = -9.14 };

        [Fact]
        public void GetStore_ByIdAndByExternalId_IsCachedUntilForced()
        {
            var manager = NewManager();
            Assert.Equal("GalvaFen Alfama", manager.GetStore(1).entity.Name);

            // The server row changes after the first load, so the unchanged name proves
            // GetStore(1) served the cached entry. Passing true forces a reload that picks up the
            // new name.
            ApiServer.ApiHost.State.Stores[0].Row["Name"] = "GalvaFen Alfama Velha";
            Assert.Equal("GalvaFen Alfama", manager.GetStore(1).entity.Name);
            Assert.Equal("GalvaFen Alfama Velha", manager.GetStore(1, true).entity.Name);

            // A lookup by external id resolves to the same StoreID the seed gives Ribeira.
            Assert.Equal(2, manager.GetStore("GF-RIBEIRA").store.StoreID);
            Assert.Null(manager.GetStore(99));
            Assert.Null(manager.GetStore("GF-NONE"));
            // Init cached the three stores; those loaded in full replace them.
            Assert.Equal(3, manager.GetStoreCacheCount());
            // Ribeira was loaded in full by the external-id lookup. Noite was never requested, so
            // its cache entry stays the partial one Init created.
            Assert.True(manager.GetStoreFromCache(2).full);
            Assert.False(manager.GetStoreFromCache(3).full);
        }

        [Fact]
        public void SearchDelivery_FindsTheStoresThatDeliverToThePostalCode()
        {
            var manager = NewManager();

            // Only Ribeira delivers to this Porto postal code.
            Assert.Equal(new long[] { 2 }, Ids(manager.SearchDelivery("4050-262").Result));
            // Alfama does not deliver; Ribeira not outside its postal codes or its country.
            Assert.Empty(manager.SearchDelivery("1100-441").Result);
            Assert.Empty(manager.SearchDelivery("4050-262", "es").Result);
        }

        [Fact]
        public void StoresNearALocation_WithinTheRadius_ByNameOrPlace_AndTakeAway()
        {
            var manager = NewManager();

            Assert.Equal(new long[] { 1 }, Ids(StoreOB.Get(manager, null, Lisbon, null).Result));
            Assert.Equal(new long[] { 1, 3, 2 }, Ids(StoreOB.Get(manager, null, Lisbon, null, 400).Result));
            // Setting isTakeAway drops Noite from the wider search, while the remaining order
            // stays the same.
            Assert.Equal(new long[] { 1, 2 }, Ids(StoreOB.Get(manager, null, Lisbon, null, 400, isTakeAway: true).Result));
            Assert.Equal(new long[] { 2 }, Ids(StoreOB.Get(manager, "ribeira", null, null).Result));
            Assert.Equal(new long[] { 3 }, Ids(StoreOB.Get(manager, null, null, "Coimbra").Result));
            Assert.Equal(new long[] { 1 }, Ids(StoreOB.GetStoresWithShadow(manager, Lisbon).Result));
            Assert.Equal(new long[] { 1, 3, 2 }, Ids(StoreOB.GetNewStores(manager, Lisbon).Result));

            // Ribeira's name does not hold the word, its products do.
            var found = StoreOB.SearchStoresAndProducts(manager, "francesinha", null, null).Result;
            Assert.Equal(new long[] { 2 }, Ids(found.Stores));
            // Products come back in id order with the store that sells them, even though the store
            // was matched only through its products.
            Assert.Equal(new long[] { 201, 202 }, found.Products.Select(p => p.product.ProductID));
            // The whole text is searched, not what comes before the ampersand.
            Assert.Empty(StoreOB.SearchStoresAndProducts(manager, "bitoque & batatas", null, null).Result.Products);
            Assert.Equal(11.50m, found.Products[0].Price);
            // Each characteristic is compared as an (option id, name) pair, and Single requires
            // exactly one found store.
            Assert.Equal(new[] { (3, "Vista rio") }, found.Stores.Single().StoreCharacteristics.Select(c => (c.CharacteristicOptionId, c.Name)));
            // Before Ribeira's catalogue is loaded, the product is found to have no variants.
            Assert.False(found.Products[0].IsModel());
            Assert.Empty(found.Products[0].GetModelChilds());
        }

        [Fact]
        public void AShoppingsStores_TheStoresAgent_AndThePeopleInside()
        {
            var manager = NewManager();

            // Shopping 1 contains only Noite, and shopping 2 yields an empty list rather than
            // null.
            Assert.Equal(new long[] { 3 }, Ids(manager.GetStoresShopping(1)));
            Assert.Empty(manager.GetStoresShopping(2));
            Assert.Equal("Joana Lopes", manager.GetStoreAgent(1).Name);
            Assert.Null(manager.GetStoreAgent(2));
            // The people count is nullable, and a store without a count yields null instead of
            // zero.
            Assert.Equal(23, manager.GetStoreCurrentPeople(1));
            Assert.Null(manager.GetStoreCurrentPeople(3));
        }

        [Fact]
        public void StoreClients_AreSearchedAndCreated_AnEmailOncePerStore()
        {
            var manager = NewManager();
            // The lowercase term still matches, so the name search ignores case.
            Assert.Equal("Ana Sousa", manager.SearchStoreClients(1, "sousa").Single().Name);
            // Pedro is a client of Ribeira.
            Assert.Empty(manager.SearchStoreClients(1, "Pedro"));

            var created = manager.CreateClientForStore(1, "Rui Costa", "rui.costa@example.com", "915000333", "256789012", "Rua do Salvador 3", "1100-466", "Lisboa");
            Assert.Equal("Rui Costa", created.Name);
            // The new client is also found by phone number, under the id that creation returned.
            Assert.Equal(created.ClientID, manager.SearchStoreClients(1, "915000333").Single().ClientID);
            // With no search term, every client of the store is listed: the seeded one plus the
            // one just created.
            Assert.Equal(2, manager.SearchStoreClients(1).Count);

            // The email check ignores case and is scoped per store. The same address is refused
            // again for store 1 but accepted for store 2, where it is stored as given.
            Assert.Throws<ArgumentException>(() => manager.CreateClientForStore(1, "Rui", "RUI.COSTA@example.com", null, null, null, null, null));
            Assert.Equal("rui.costa@example.com", manager.CreateClientForStore(2, "Rui Costa", "rui.costa@example.com", null, null, null, null, null).EmailAddress);
        }

        [Fact]
        public void StagingMessage_IsTheStoresElseItsBrandsElseTheGeneralOne()
        {
            var manager = NewManager();
            // The staging notification config is loaded before any message is asked for.
            manager.GetStagingConfigNotifications();

            Assert.Equal("A cozinha da Alfama já está a preparar o seu pedido.", manager.GetStagingMessage(manager.GetStore(1).store, 1));
            Assert.Equal("O seu pedido está a ser preparado.", manager.GetStagingMessage(manager.GetStore(2).store, 1));
            Assert.Equal("O seu pedido está pronto.", manager.GetStagingMessage(manager.GetStore(2).store, 2));
            // Stage 3 has no message at any of the three levels, so the result is null.
            Assert.Null(manager.GetStagingMessage(manager.GetStore(2).store, 3));
        }

        [Fact]
        public void AStoreOpenPastMidnight_IsOpenEarlySundayFromSaturdayNight()
        {
            // Noite opens at 20:00 for 12 hours every day; without its own Sunday-morning window.
            ApiServer.ApiHost.State.Stores.Single(s => s.StoreID == 3).BusinessHours.RemoveAll(h => h.DayOfWeek == 0 && h.TimeOpen == "00:00:00");
            var noite = NewManager().GetStore(3);
            // AddDays(7 - DayOfWeek) always lands on a later Sunday. On a Wednesday (3) it adds 4,
            // and on a Sunday (0) it adds 7, never today.
            var sunday = DateTime.Today.AddDays(7 - (int)DateTime.Today.DayOfWeek);

            // Saturday's window runs from 20:00 until 08:00 Sunday, so 03:00 is inside it and
            // 09:00 is not.
            Assert.True(noite.isOpenOnDate(sunday.AddHours(3)));
            Assert.False(noite.isOpenOnDate(sunday.AddHours(9)));
        }

        [Fact]
        public void BusinessHoursText_GroupsDaysInARow_NotAcrossAClosedDay()
        {
            // Alfama opens at 08:00 for 16 hours every day; here it closes on Tuesdays.
            ApiServer.ApiHost.State.Stores.Single(s => s.StoreID == 1).BusinessHours.RemoveAll(h => h.DayOfWeek == 2);
            // Day turns a DayOfWeek number (0 for Sunday) into its culture-formatted abbreviated
            // name, the form getString is expected to print.
            string Day(int day) => new DateTime(2016, 5, day + 1).ToString("ddd");

            // With Tuesday removed, the run breaks into Sunday to Monday and Wednesday to
            // Saturday. The 16 hours from 08:00 end at midnight, which is shown as 00:00.
            Assert.Equal(new[] { Day(0) + " a " + Day(1) + " : 08:00 - 00:00", Day(3) + " a " + Day(6) + " : 08:00 - 00:00" },
                StoreBusinessHour.getString(NewManager().GetStore(1).StoreBusinessHour, null));
        }

        /// <summary>
        /// Ids reduces results to StoreIDs in their original order, so order-sensitive Assert.Equal
        /// checks ranking as well as membership.
        /// </summary>
        static IEnumerable<long> Ids(IEnumerable<StoreObject> stores)
        {
            return stores.Select(s => s.store.StoreID);
        }
    }
}
