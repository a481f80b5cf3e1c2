/*
 * Each test builds a fresh Manager with NewManager and calls it directly, the way any caller of
 * the library would, then compares what it gets with the test server's seed. The tests cover init
 * data, the application with its sections and configuration values, and what the Manager keeps in
 * the key chain.
 */
using System.Linq;
using RestaurantApp;
using RestaurantApp.GoogleMapPlaceAPI;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The library's app setup calls, made as a caller of the Manager makes them, against the
    /// server stand-in's seed: init and languages, the application and its configuration, the device.
    /// </summary>
    public class AppSetupTests : ServerTest
    {
        [Fact]
        public void Init_GivesTheLanguagesTheStoresNearestFirstTheShoppingsAndTheHighlightedProducts()
        {
            var manager = NewManager();
            // Beside the Porto store.
            var porto = new Location { lat = 41.15, lng = -8.61 };
            // GetInit returns a task, and Wait blocks until it ends, so baseData is filled before
            // it is read.
            manager.GetInit(porto).Wait();

            var data = manager.baseData;
            Assert.Equal(new[] { "pt-PT", "en-GB" }, data.Languages.Select(l => l.Locale));
            Assert.Equal(2, manager.GetLanguages().Count);
            // NewStores is checked in the order given, 2, 3, 1. For the same location,
            // GetStoresWithShadow gives only store 1.
            Assert.Equal(new long[] { 2, 3, 1 }, data.NewStores.Select(s => s.store.StoreID));
            Assert.Equal(new long[] { 1 }, manager.GetStoresWithShadow(porto).Result.Select(s => s.store.StoreID));
            Assert.Equal("Galerias da República", data.Shoppings.Single().Name);
            // The ids are sorted before the comparison, so the order of the suggested products
            // does not matter.
            Assert.Equal(new long[] { 101, 201 }, data.SuggestedProducts.Select(p => p.product.ProductID).OrderBy(id => id));
            var francesinha = data.SuggestedProducts.Single(p => p.product.ProductID == 201);
            Assert.Equal("Francesinha", francesinha.productTranslation.Name);
            Assert.Equal(11.50m, francesinha.Price);
            // Its kitchen time, read while its store's catalogue is not loaded.
            Assert.Equal(25, francesinha.GetTimeToReady());
        }

        [Fact]
        public void Application_ItsSectionsConfigurationValuesBrandsAndCompany()
        {
            var manager = NewManager();

            Assert.Equal("GalvaFen", manager.GetApplication().Name);
            Assert.Equal(3, manager.Application.applicationSections.Count);
            // Of the application's three sections, GetApplicationSections(1) gives two, compared
            // as id and name pairs.
            Assert.Equal(new[] { (2L, "Reservas"), (3L, "Ementas") }, manager.GetApplicationSections(1).Select(s => (s.SectionID, s.Name)));
            Assert.Equal("5.00", manager.GetApplicationConfigurations().Single(v => v.Name == "MinimumOrderValue").Value);
            Assert.Equal("GalvaFen", manager.GetBrands().Single().Name);
            Assert.Equal(1009, manager.GetCompany().CompanyID);
        }

        [Fact]
        public void FirstUseAndDeviceInfo_AreKeptInTheKeyChain_TestVersionFollowsTheAddress()
        {
            var manager = NewManager();
            // FirstUse is true until SaveFirstUse stores the mark. The same manager then reads
            // false.
            Assert.True(manager.FirstUse());
            Assert.True(manager.SaveFirstUse());
            Assert.False(manager.FirstUse());

            Assert.True(manager.SaveDeviceInfo((int)Manager.PlatformEnum.Android, "uuid-7", "fcm-7", "Pixel", "Pixel 8"));
            Assert.Equal(Manager.PlatformEnum.Android, manager.GetDevicePlatform());
            Assert.Equal(new[] { "uuid-7", "fcm-7", "Pixel", "Pixel 8" }, new[] { manager.GetUUID(), manager.GetFCMToken(), manager.GetDeviceName(), manager.GetDeviceModel() });

            Assert.False(manager.TestVersion);
            Assert.True(new Manager("YOUR_APP_ID", "YOUR_AUTH_KEY", null, "http://localhost:5080/").TestVersion);
        }
    }
}
