/*
 * These tests build carts either directly, from a store id and a manager, or through CartAt and
 * the manager-based Product, both imported from OrdersTests. They check the Total, removal of
 * linked lines, stock counting, packaging and bag lines, loyalty rebates, change events and
 * resource extras against the server's seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;
using static GalvaFen.Tests.OrdersTests;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The order total the cart sends and shows, as lines come and go.
    /// </summary>
    public class CartTests : ServerTest
    {
        [Fact]
        public void Remove_TakesTheLineAndTheLinesLinkedToIt_OutOfTheTotal()
        {
            var cart = new Cart(1, NewManager());
            cart.Add(Product(10), 7.50m);
            cart.Add(Product(11), 2.00m);
            cart.Add(Product(12), 1.80m);
            var burger = cart.Lines[0];
            // Fries added along with the burger go with it.
            cart.Lines[1].LinkedLineId = burger.Id;
            // 7.50 + 2.00 + 1.80 = 11.30.
            Assert.Equal(11.30m, cart.Total);

            cart.Remove(cart.Lines[2]);
            // Taking out the 1.80 line leaves 9.50. Removing the burger with removeLinkedLines
            // also takes the fries linked to it, leaving an empty cart with a total of 0.
            Assert.Equal(9.50m, cart.Total);

            cart.Remove(burger, removeLinkedLines: true);
            Assert.Empty(cart.Lines);
            Assert.Equal(0m, cart.Total);
        }

        [Fact]
        public void Stock_OfAProductWithoutAStockID_CountsOnlyItsOwnLines()
        {
            var cart = CartAt(1, out var manager);
            // With twelve bitoques in the cart, the tart still reports a stock of 12 and can still
            // be added, because only the tart's own lines count against its stock.
            cart.Add(OrdersTests.Product(manager, 1, 101), quantity: 12);
            var tart = OrdersTests.Product(manager, 1, 105);
            Assert.Equal((true, 12m), (tart.HasStock, tart.StockQuantity));
            Assert.NotNull(cart.Add(tart));
        }

        [Fact]
        public void PackagingAndBag_ForATakeAway()
        {
            var cart = CartAt(2, out var manager);
            // This is a take-away with packaging charged. The check adds exactly one packaging
            // line, of product 206.
            cart.SetTakAway();
            cart.PackagingTax = true;
            var francesinha = cart.Add(OrdersTests.Product(manager, 2, 201));
            // The beer goes with the francesinha: it is no packaging of it.
            cart.Add(OrdersTests.Product(manager, 2, 203)).LinkedLineId = francesinha.Id;
            // A line priced by the caller, of a product the store does not list.
            cart.Add(Product(10), 1.00m);
            Assert.True(cart.NeedsProductsPackaging());
            cart.CheckProductPackaging();
            Assert.Equal(206, cart.Lines.Single(l => l.PackagingTax).ProductId);

            // Calling CheckProductBag again with Clear set does not leave a second bag: only one
            // line of 207 remains.
            cart.CheckProductBag(new List<long> { 207 });
            cart.CheckProductBag(new List<long> { 207 }, Clear: true);
            Assert.Single(cart.Lines, l => l.ProductId == 207);
        }

        [Fact]
        public void LoyaltyCard_SetOnAnEmptyCart_AndItsPrizesRebatedOnce()
        {
            var manager = NewManager();
            // SetLoyaltyCard returns a task, and Wait ensures the card is on the current cart
            // before it is read.
            manager.SetLoyaltyCard("2900000000017", 1).Wait();
            var cart = manager.CurrentCart;
            Assert.Equal("2900000000017", cart.LoyaltyCard);
            // Calling RebateLoyaltyAllPrizes a second time still succeeds, but prize "1" is listed
            // only once.
            cart.RebateLoyaltyAllPrizes();
            Assert.True(cart.RebateLoyaltyAllPrizes());
            Assert.Equal(new[] { "1" }, cart.LoyaltyPrizesToRebate);

            // A money rebate is not carried into the next order.
            cart.RebateLoyaltyMoney(2.00m);
            cart.Clean();
            Assert.Null(cart.LoyaltyValueToRebate);
        }

        [Fact]
        public void MenuChoicesAddedTogether_EachNamesItsOwnLineWhenChanged()
        {
            // Alfama's set menu, its drink level taking two.
            ApiServer.ApiHost.State.CatalogueRows("MenuLevels").Where(l => (int)l["Level"] == 2).ToList().ForEach(l => l["MaxProducts"] = 2);
            var cart = CartAt(1, out var manager, false);
            // Adding menu 107 gives the choices for its levels. Adding the first choice gives the
            // next ones, and the last Add completes the menu with the chosen products.
            cart.Add(OrdersTests.Product(manager, 1, 107), 1, out List<SectionProductObject> choices, out _);
            cart.Add(choices[0], 1, out choices, out _);
            cart.Add(choices, 1, out _, out _, out _, out _);
            var changed = new List<CartItem>();
            // The handler is attached only after the menu is in the cart, so the adds themselves
            // are not recorded.
            cart.CartChanged += (sender, e) => changed.Add(e.CartItemChanged);

            var beer = cart.Lines.Single(l => l.ProductId == 103);
            beer.Quantity = 2;
            // Changing the beer's quantity raises exactly one event, and it names the beer line
            // itself.
            Assert.Same(beer, changed.Single());
        }

        [Fact]
        public void ResourceExtra_PricedLessTheLinesDiscount()
        {
            var cart = CartAt(1, out _, false);
            var period = new RestaurantApp.Model.ResourcePeriod { ResourcePeriodID = 2, Price = 8.00m, Selected = true };
            var table = new RestaurantApp.Model.ResourceMatrix { ResourceMatrixID = 11, Resource = new ResourceObject { ResourcesPeriod = new List<RestaurantApp.Model.ResourcePeriod> { period } }, Zone = new RestaurantApp.Model.ResourceZone() };
            // A table booked for tomorrow in a period priced 8.00.
            var line = cart.Add(table, period, DateTime.Today.AddDays(1), DateTime.Today.AddDays(1));
            line.AddExtra(new CartResourceExtra { Resource = new ResourceExtra { Price = 2.00m }, Quantity = 1 });
            // An extra with no price set counts as free.
            line.AddExtra(new CartResourceExtra { Resource = new ResourceExtra(), Quantity = 1 });
            line.Discount = 10;
            // The priced extra is 2.00 less 10%, which is 1.80. The total of 9.00 is 7.20 (the
            // 8.00 period less 10%) plus 1.80, plus 0 for the unpriced extra.
            Assert.Equal((1.80m, 9.00m), (line.Extras[0].Price, cart.Total));
        }

        /// <summary>
        /// A bare product with only its ids, in store 1 and without a price, so each Add that uses
        /// it passes the price itself.
        /// </summary>
        private static SectionProductObject Product(long id)
        {
            return new SectionProductObject
            {
                product = new SectionProduct { ProductID = id },
                productStore = new SectionProductStore { ProductID = id, StoreID = 1 },
            };
        }
    }
}
