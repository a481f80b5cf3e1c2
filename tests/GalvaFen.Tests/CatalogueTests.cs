/*
 * Each test builds a fresh Manager and reads a store's catalogue through it, comparing ids, names,
 * prices, families, menu levels, stock and highlights with the server's seed. Some reads are made
 * before the catalogue is loaded, to check that those calls work on their own. Other tests change
 * the server's rows first, then read again or call an update to see the change reach the cached
 * products. Ids reduces product lists to their ids, so lists can be compared in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// A store's product catalogue through the library, as a caller of the Manager reads it, against
    /// the server stand-in's seed (Alfama's menus, mains, drinks, house sweets on a production table
    /// and small plates with no published product; Ribeira's francesinhas).
    /// </summary>
    public class CatalogueTests : ServerTest
    {
        [Fact]
        public void GetProducts_ListsTheStoresOwnProducts_WithTheirPricesNamesAndIds()
        {
            var manager = NewManager();
            var store = manager.GetStore(1);

            // GetProducts loads store 1's catalogue: products 101 to 107, plus 206 and 207, the
            // packaging and bag products used by the cart tests.
            var products = manager.GetProducts(store);
            Assert.Equal(new long[] { 101, 102, 103, 104, 105, 106, 107, 206, 207 }, Ids(products));
            var bitoque = products[0];
            Assert.Equal("Bitoque", bitoque.productTranslation.Name);
            Assert.Equal(9.50m, bitoque.Price);
            // Lookups by id, by external id and by barcode all return the same cached object, not
            // a copy.
            Assert.Same(bitoque, manager.GetProduct(store, 101));
            Assert.Same(bitoque, manager.GetProductByExternalID(store, 5101));
            Assert.Same(bitoque, manager.GetProductWithBarcode("5601000001011", 1, null));
            // Another store's product, or one the store does not publish, is not found.
            Assert.Null(manager.GetProduct(store, 201));
            // 201 belongs to Ribeira, and 108 is not published by Alfama.
            Assert.Null(manager.GetProduct(store, 108));
            Assert.Null(manager.GetProductByExternalID(store, 5201));
            // The same barcode in each store is each store's own product.
            manager.GetProducts(manager.GetStore(2));
            Assert.Equal(203, manager.GetProductWithBarcode("5601000001035", 2, null).product.ProductID);
        }

        [Fact]
        public void TheCatalogue_ComesInTheManagersLanguage()
        {
            var manager = NewManager();
            // Language 2 is the second one from init, en-GB, so names come back in English.
            manager.SetLanguage(2);
            var store = manager.GetStore(1);

            Assert.Equal("Steak with egg", manager.GetProduct(store, 101).productTranslation.Name);
            Assert.Equal("Mains", manager.GetProductFamilies(store).Single(f => f.productFamily.ProductFamilyID == 11).productFamilyTranslation.Name);
            Assert.Equal(new[] { "Main", "Drink" }, manager.GetProduct(store, 107).GetMenu(1).Select(l => l.Name));
        }

        [Fact]
        public void Families_ThePublishedOnes_FilteredByDeliveryTypeAndAvailability()
        {
            var manager = NewManager();
            var store = manager.GetStore(1);
            // Both read before the catalogue is loaded.
            Assert.Equal(new long[] { 14, 11, 12, 13, 23 }, manager.GetAllFamilies(1).Select(f => f.productFamily.ProductFamilyID));
            // A separate manager, so GetProductForFamily is read with no catalogue loaded yet.
            var other = NewManager();
            other.GetStore(1);
            Assert.Equal(new long[] { 101, 102 }, Ids(other.GetProductForFamily(11, 1)));

            var families = manager.GetProductFamilies(store);
            Assert.Equal(new long[] { 14, 11, 12, 13, 23 }, families.Select(f => f.productFamily.ProductFamilyID));
            // families[2] is family 12, the drinks: 103 is the draught beer and 104 the juice.
            Assert.Equal(new long[] { 103, 104 }, Ids(families[2].Products));
            // Draught beer is not sold to take away; the juice is sold out.
            Assert.Equal(new long[] { 104 }, Ids(manager.GetProductFamilies(store, deliveryType: (int)Cart.DeliveryTypeEnum.TakeAway)[2].Products));
            Assert.Equal(new long[] { 103 }, Ids(manager.GetProductFamilies(store, filterAvailable: true)[2].Products));
            // Of the published families, only 13, the sweets, is made on a production table.
            Assert.Equal(new long[] { 13 }, manager.GetProductFamiliesWithProduction(store).Select(f => f.productFamily.ProductFamilyID));

            // Asked for every family, the one with no published product comes too.
            manager.GetProducts(store, publishedFamiliesOnly: false, refresh: true);
            Assert.Contains(manager.GetAllFamilies(1), f => f.productFamily.ProductFamilyID == 15);
        }

        [Fact]
        public void TheMenu_HasItsLevelsWithTheirChoicesAndExtraCosts()
        {
            var manager = NewManager();
            var store = manager.GetStore(1);
            // A level read before the catalogue is loaded.
            Assert.Equal("Prato", SectionProductMenuLevel.get(manager, 1, 1, 1).Name);

            var menu = manager.GetProduct(store, 107);
            Assert.True(menu.IsMenu);
            Assert.False(manager.GetProduct(store, 101).IsMenu);
            var levels = menu.GetMenu(1);
            Assert.Equal(new[] { "Prato", "Bebida" }, levels.Select(l => l.Name));
            Assert.Equal(new long[] { 101, 102 }, Ids(levels[0].Products));
            // Level prices are what a choice adds to the menu: the bitoque adds 0 and product 102
            // adds 2.50.
            Assert.Equal(new decimal?[] { 0m, 2.50m }, levels[0].Products.Select(p => p.Price));
            Assert.Equal(new decimal?[] { 0m, 1.00m }, levels[1].Products.Select(p => p.Price));
        }

        [Fact]
        public void AProduct_ItsCharacteristicsUpgradeSuggestionsAndNutritionalValues()
        {
            var manager = NewManager();
            var store = manager.GetStore(1);
            var bitoque = manager.GetProduct(store, 101);
            var beer = manager.GetProduct(store, 103);

            Assert.Single(bitoque.GetCharacteristics());
            Assert.Empty(beer.GetCharacteristics());
            Assert.Equal(102, bitoque.GetProductUpgrade());
            // Upgrading the bitoque to 102 costs 2.50 more, the same as the difference on the
            // menu's first level.
            Assert.Equal(2.50m, bitoque.GetProductUpgradeValueDiference());
            Assert.Equal(103, beer.GetProductUpgrade());
            Assert.Equal(new long[] { 103 }, Ids(bitoque.Suggestions));
            Assert.Equal(690m, bitoque.NutritionalValues.Single(v => v.ItemValueType == SectionProductNutritionalValue.ItemValueTypesEnum.EnergyInKilocalories).Value);
            Assert.Equal(15, bitoque.GetTimeToReady());
            // A custard tart free with each set menu paid.
            var used = new List<SectionProductSuggestion.SectionProductSuggestionUsed> { new SectionProductSuggestion.SectionProductSuggestionUsed { ProductID = 107, LineQuantity = 2 } };
            // Two menus on one line give two free tarts.
            Assert.Equal(2, SectionProductSuggestion.GetSugestionsFreeQuantity(manager, used, 1).Single(p => p.product.ProductID == 105).SuggestionOfferQuantity);
        }

        [Fact]
        public void TimeToReady_OfAProductMadeInRuns_CountsTheWholeWaitForTheNextRun()
        {
            var server = ApiServer.ApiHost.State;
            // ProductionTimeType 2 marks a product that is made in runs. Both 101 and 102 are set
            // this way, but only 101 gets a next run time.
            server.CatalogueRows("Products").Single(p => (long)p["ProductID"] == 101)["ProductionTimeType"] = 2;
            // The next run in a day, two hours and five and a half minutes.
            server.ProductStore(1, 101)["ProductionNextTime"] = DateTime.Now.AddMinutes(24 * 60 + 125.5);
            server.CatalogueRows("Products").Single(p => (long)p["ProductID"] == 102)["ProductionTimeType"] = 2;
            var manager = NewManager();

            // 24 × 60 + 125 = 1565 whole minutes. The extra half minute covers the time the test
            // takes to run, so the answer is still 125 past the day.
            Assert.Equal(24 * 60 + 125, manager.GetProduct(manager.GetStore(1), 101).GetTimeToReady());
            // One with no next run set has no time to give.
            Assert.Null(manager.GetProduct(manager.GetStore(1), 102).GetTimeToReady());
        }

        [Fact]
        public void Stock_DailyAndProduction_IsTheStockTheServerHolds()
        {
            var manager = NewManager();
            var store = manager.GetStore(1);
            // Store 1 has daily stock for 101 and 102, while store 99 gives null rather than an
            // empty list.
            Assert.Equal(new[] { (101L, 20m), (102L, 2m) }, SectionProductOb.GetDailyStock(manager, 1).Select(s => (s.ProductID, s.Stock)));
            Assert.Null(SectionProductOb.GetDailyStock(manager, 99));

            // The family with ProdutionTableValidation 1 is the sweets family, whose stock comes
            // from the production table.
            var sweets = manager.GetProductFamilies(store).Single(f => f.productFamily.ProdutionTableValidation == 1);
            var rice = sweets.Products.Single(p => p.product.ProductID == 106);
            Assert.False(rice.HasStock);
            // Made again in the kitchen: the production table's stock reaches the product.
            ApiServer.ApiHost.State.ProductStore(1, 106)["Stock"] = 6;
            bool? changed = null;
            // The handler is attached before UpdateStock, so the event from the refresh is caught,
            // and it reports HasStock true.
            rice.StockChanged += (sender, e) => changed = e.HasStock;
            sweets.UpdateStock(1, 1);
            Assert.True(changed);
            Assert.Equal(6m, rice.StockQuantity);
        }

        [Fact]
        public void UpdateProduct_ReloadsTheCachedProduct_AndDropsOneNoLongerSold()
        {
            var manager = NewManager();
            var store = manager.GetStore(1);
            var bitoque = manager.GetProduct(store, 101);

            ApiServer.ApiHost.State.ProductStore(1, 101)["Price"] = 10.00m;
            // UpdateProduct reloads the same cached object, so the reference taken earlier now
            // shows the new price.
            SectionProductObject.UpdateProduct(manager, store, 101);
            Assert.Equal(10.00m, bitoque.Price);

            ApiServer.ApiHost.State.ProductStore(1, 101)["Published"] = false;
            // Once the product is unpublished on the server, the update removes it from the
            // store's cache.
            SectionProductObject.UpdateProduct(manager, store, 101);
            Assert.Null(manager.GetProduct(store, 101));
        }

        [Fact]
        public void HighlightsTagsSearchableProductsAndImages_OfAStore()
        {
            var manager = NewManager();
            var store = manager.GetStore(1);

            // GetStoreHighlightsProducts reads ManagerProductsHighlights, so that property is set
            // first.
            manager.ProductsHighlights = manager.GetProductHighlights(1, null, 1);
            Assert.Equal(new long[] { 101 }, Ids(manager.GetStoreHighlightsProducts(1)));
            // Those of the store's brand too, and later those that have not started yet.
            Assert.Equal(new long[] { 101, 201, 105 }, manager.GetProductHighlights(1, DateTime.Today.AddDays(15), 1).Select(h => h.ProductID));
            Assert.Equal(new long[] { 201 }, manager.GetProductHighlights(1, null, 2).Select(h => h.ProductID));

            var tags = manager.GetSectionProductStoreTags(store);
            // The "nata" tag finds the tart, while "FRANCESINHA" is not among store 1's tags,
            // since the francesinha is Ribeira's.
            Assert.Equal(105, manager.GetProductWithBarcode("nata", 1, tags).product.ProductID);
            Assert.Null(manager.GetProductWithBarcode("FRANCESINHA", 1, tags));

            manager.SetSearchableProducts(store);
            // The searchable products are the store's own products, compared without regard to
            // order.
            Assert.Equal(Ids(manager.GetProducts(store)), Ids(manager.GetSearchableProducts(store)).OrderBy(id => id));
            Assert.Contains("galvafen/products/bitoque.jpg", manager.GetAllImageUrls());
            Assert.Contains("galvafen/families/doces.jpg", manager.GetAllImageUrls());
        }

        /// <summary>
        /// Turns a product list into its ids, keeping the order.
        /// </summary>
        static IEnumerable<long> Ids(IEnumerable<SectionProductObject> products)
        {
            return products.Select(p => p.product.ProductID);
        }
    }
}
