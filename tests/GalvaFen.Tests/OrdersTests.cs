/*
 * The tests drive a Cart obtained from a Manager through menus, upgrades, extras, packaging,
 * delivery slots, resource bookings, loyalty, validation, ordering and reordering. They compare
 * totals, lines and ValidationResult codes with the seeded catalogue. CartAt prepares most tests:
 * it opens every store all day on the shared server State, builds a signed-in or anonymous
 * Manager, loads the store's products and creates that store's cart. Many tests then change the
 * server State (stock, a price, delivery costs, hours) between two calls, so the next Validate or
 * Order sees the change. The order of steps inside each test therefore matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;
using static RestaurantApp.Cart;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The cart and the orders, through a Manager's own cart against the stand-in's catalogue:
    /// Alfama (store 1) with its set menu (a main and a drink, a custard tart free with it), its
    /// tables Mesa 1 (a bill open) and Mesa 2; Ribeira (store 2) with the francesinha's extras and
    /// packaging, a bag, and delivery slots charging fee product 900; the demo client's orders.
    /// </summary>
    public class OrdersTests : ServerTest
    {
        /// <summary>
        /// This is tomorrow at 13:00. Tests add hours to reach other times: +3 gives 16:00, +7
        /// gives 20:00 and +8 gives 21:00.
        /// </summary>
        static readonly DateTime Tomorrow1pm = DateTime.Today.AddDays(1).AddHours(13);
        /// <summary>
        /// Prefix of every QR code read here. What follows selects a store ("2"), a store and kiosk
        /// transaction ("1/3") or a store and table code ("1#...").
        /// </summary>
        const string Code = "https://restaurants.booking.example/";

        /// <summary>
        /// A shortcut to the live server state, which tests both read and change.
        /// </summary>
        static ApiServer.State Server => ApiServer.ApiHost.State;

        [Fact]
        public void Cart_MenuLevelsReplaceUpgradeAndRemove_MoveTheTotalAndRaiseChanges()
        {
            var cart = CartAt(1, out var manager, false);
            var changes = new List<CartChangedEventArgs.ChangeTypes>();
            // Records each change type in order, for the comparison at the end of the test.
            cart.CartChanged += (sender, e) => changes.Add(e.ChangeType);

            // Adding steak 101 leaves one pending suggestion entry, offering product 103.
            var bitoque = cart.Add(Product(manager, 1, 101), quantity: 2);
            Assert.Equal(new long[] { 103 }, cart.SuggestionProductsPending.Single().Value.Select(p => p.product.ProductID));
            // This Add overload reports the next level of the menu to fill, with its name and
            // choices. Each choice added through it returns the following level, until choices
            // comes back null when the menu is complete.
            var menu = cart.Add(Product(manager, 1, 107), 1, out List<SectionProductObject> choices, out string level);
            Assert.Equal("Prato", level);
            Assert.Equal(new long[] { 101, 102 }, Ids(choices));
            cart.Add(choices[1], 1, out choices, out level);
            Assert.Equal("Bebida", level);
            Assert.Equal(new decimal?[] { 0m, 1.00m }, choices.Select(p => p.Price));
            cart.Add(choices[0], 1, out choices, out level);
            Assert.Null(choices);
            // Worked total: the steak is 2 × 9.50 = 19.00 and the completed menu is 13.50, giving
            // 32.50. Count sums the quantities, 2 + 1. CountLines counts only the two top-level
            // lines.
            Assert.Equal((32.50m, 3m, 2m), (cart.Total, cart.Count, cart.CountLines));

            // The steak upgraded to veal; the drink taken off, its level offered again.
            cart.Replace(bitoque, Product(manager, 1, Product(manager, 1, 101).GetProductUpgrade().Value));
            // The steak line now holds upgrade 102 at 12.00 each, so the total is 2 × 12.00 +
            // 13.50 = 37.50.
            Assert.Equal(37.50m, cart.Total);
            // RemoveLast takes off the menu's drink and returns that level's choices, 103 and 104,
            // for choosing again. Three lines remain: the steak, the menu and the menu's main.
            Assert.Equal(new long[] { 103, 104 }, Ids(cart.RemoveLast(out level, out var removed, out _, out _)));
            Assert.Equal(new long[] { 103 }, Ids(removed));
            Assert.Equal(3, cart.Lines.Count);
            cart.Remove(menu);
            // Removing the menu also removes its chosen main, leaving only the steak line at
            // 24.00.
            Assert.Equal((24.00m, 1), (cart.Total, cart.Lines.Count));
            // Every Add raised Added, including the two menu choices, and Replace raised Modified.
            // RemoveLast and Remove each raised a single Removed, even though Remove took two
            // lines.
            Assert.Equal(new[] { CartChangedEventArgs.ChangeTypes.Added, CartChangedEventArgs.ChangeTypes.Added, CartChangedEventArgs.ChangeTypes.Added,
                CartChangedEventArgs.ChangeTypes.Added, CartChangedEventArgs.ChangeTypes.Modified, CartChangedEventArgs.ChangeTypes.Removed,
                CartChangedEventArgs.ChangeTypes.Removed }, changes);
        }

        [Fact]
        public void Cart_ExtrasPackagingAndBag_ArePricedByTheStore()
        {
            var cart = CartAt(2, out var manager);
            // With take-away and PackagingTax set, the francesinha with two of extra 204 is priced
            // 13.50. That is 2.00 above the plain 11.50 seen in the delivery test, and the extra
            // also shows in the line's name.
            cart.SetTakAway();
            cart.PackagingTax = true;
            var francesinha = cart.Add(Product(manager, 2, 201), ingredients: new List<SectionProductIngredient> { new SectionProductIngredient { ProductIngredientID = 204, Quantity = 2 } });
            Assert.Equal((13.50m, "Francesinha (2XOvo estrelado)"), (francesinha.UnitPrice, francesinha.ProductName));

            Assert.True(cart.NeedsProductsPackaging());
            cart.CheckProductPackaging();
            // Packaging product 206 is added as a line linked to the francesinha and flagged
            // PackagingTax. After that, no packaging is reported missing.
            Assert.Equal(206, cart.Lines.Single(l => l.LinkedLineId == francesinha.Id && l.PackagingTax).ProductId);
            Assert.False(cart.NeedsProductsPackaging());
            // Bag 207 is added. The cart total of 13.90 is 13.50 plus 0.40 for the packaging and
            // the bag together, and the server-parsed total agrees.
            cart.CheckProductBag(new List<long> { 207 });
            Assert.True(cart.CheckIfCartHasBag(new List<long> { 207 }));
            Assert.Equal(13.90m, cart.Total);
            Assert.Equal((ValidationResult.OK, 13.90m), (cart.Validate(), cart.TotalParsed));

            // With removeLinkedLines, the packaging line goes too. The bag is not linked to the
            // francesinha, so it stays.
            cart.Remove(francesinha, removeLinkedLines: true);
            Assert.Equal(new long[] { 207 }, cart.Lines.Select(l => l.ProductId));
        }

        [Fact]
        public void Cart_DeliverySlotFeeAndCost_AndTheSlotsMinimum()
        {
            var cart = CartAt(2, out var manager);
            cart.Add(Product(manager, 2, 201));
            var address = new Address { AddressID = 7, Street = "Rua das Flores 10", ZipCode = "4050-262", ZipCodeCity = "Porto" };
            // Store 2 offers exactly one slot now: lunch, type 1, charging fee product 900.
            var lunch = Assert.Single(manager.GetDeliverySlotsAvailable(cart.Store));
            Assert.Equal((1, 900L), (lunch.DeliverySlotTypeId.Value, lunch.DeliveryProductId.Value));

            cart.SetDelivery(address, Tomorrow1pm, "2.º esq.", lunch, "Marta", "marta.ribeiro@example.com", "912345678");
            cart.SetSlot(lunch);
            // Worked total: the plain francesinha at 11.50 plus the slot's 2.50 fee gives 14.00.
            Assert.Equal(14.00m, cart.Total);
            Assert.Equal(ValidationResult.OK, cart.Validate());
            cart.CleanSlot();
            cart.SetDelivery();
            // After CleanSlot, the parameterless SetDelivery adds the store's delivery-cost line
            // instead. It is also 2.50 and becomes the last line, so the total stays 14.00.
            Assert.Equal((14.00m, 2.50m), (cart.Total, cart.Lines.Last().PVPvalue));
            // Without delivery costs the store adds no fee line.
            Server.Stores.Single(s => s.StoreID == 2).DeliveryCosts.Clear();
            // A new cart is made after the costs are cleared. Its SetDelivery leaves it with no
            // lines at all.
            var noCost = CartAt(2, out _);
            noCost.SetDelivery();
            Assert.Empty(noCost.Lines);

            // Dinner takes orders from 20 €.
            cart.SetDelivery(address, Tomorrow1pm.AddHours(7), null, new DeliverySlotsAvailable { DeliverySlotTypeId = 2, DeliveryProductId = 900 }, "Marta", null, null);
            // At 14.00 this dinner-slot cart validates as StoreCommunicationFailure. Changing the
            // address's zip code afterwards gives InvalidZipCode instead.
            Assert.Equal(ValidationResult.StoreCommunicationFailure, cart.Validate());
            address.ZipCode = "1100-441";
            Assert.Equal(ValidationResult.InvalidZipCode, cart.Validate());
        }

        [Fact]
        public void Cart_ResourceLines_RestoredFromSavedJson_KeepTheirTotal()
        {
            var cart = CartAt(1, out _, false);
            var period = new RestaurantApp.Model.ResourcePeriod { ResourcePeriodID = 2, Price = 8.00m, Selected = true };
            var table = new RestaurantApp.Model.ResourceMatrix { ResourceMatrixID = 11, Resource = new ResourceObject { ResourcesPeriod = new List<RestaurantApp.Model.ResourcePeriod> { period } }, Zone = new RestaurantApp.Model.ResourceZone() };
            // A table with a single 8.00 period is booked from tomorrow 13:00 to the next day. A
            // Discount of 10 is set on the item that Add returns, and the total comes to 14.40.
            cart.Add(table, period, Tomorrow1pm, Tomorrow1pm.AddDays(1)).Discount = 10;
            Assert.Equal(14.40m, cart.Total);
            // Only cart.Resources is serialised. Each restored item keeps its matrix id 11 and
            // period id 2.
            var saved = JsonConvert.SerializeObject(cart.Resources);

            var restored = CartAt(1, out _, false);
            foreach (var line in JsonConvert.DeserializeObject<List<CartResourceItem>>(saved))
            {
                Assert.Equal((11L, 2L), (line.ResourceMatrixID, line.ResourcePeriodID));
                line.Load(restored);
                restored.Resources.Add(line);
            }
            var back = restored.Resources.Single();
            // After Load against the new cart and being added to it, the item reports that cart's
            // ID as CartID. The cart becomes a Resources cart, and its total is again 14.40.
            Assert.Equal((CartTypeEnum.Resources, 14.40m, 11L, 2L, restored.ID), (restored.CartType, restored.Total, back.ResourceMatrixID, back.ResourcePeriodID, back.CartID));
            restored.Remove(back);
            Assert.Empty(restored.Resources);
        }

        [Fact]
        public void Cart_CreatedAndDeleted_WithTheLoyaltyCardItHeld()
        {
            var manager = NewManager();
            // No cart of store 1 exists beforehand, so the cart read next comes from the loyalty
            // call.
            manager.DeleteCart(1);

            // Setting the card makes the store's cart.
            manager.SetLoyaltyCard("2900000000017", 1).Wait();
            var cart = manager.CurrentCart;
            Assert.Equal((1L, "2900000000017"), (cart.StoreId, cart.LoyaltyCard));
            // While store 1's cart exists, creating store 2's cart throws. Deleting store 1's cart
            // marks the server's loyalty transaction Aborted and clears the card on the old cart
            // object. After that, store 2's cart can be made.
            Assert.Throws<Exception>(() => manager.CreateCart(2));
            manager.DeleteCart(1);
            Assert.Equal("Aborted", Server.LoyaltyTransactions.Single().Status);
            Assert.Null(cart.LoyaltyCard);
            manager.CreateCart(2);
            Assert.Equal(2, manager.CurrentCart.StoreId);
        }

        [Fact]
        public void Validate_PricesTheCartFromTheCatalogue_AndApplyTakesTheServersPrices()
        {
            var cart = CartAt(1, out var manager);
            cart.SetRestaurant();
            cart.Add(Product(manager, 1, 101), quantity: 2);
            cart.Add(Product(manager, 1, 107), 1, out List<SectionProductObject> choices, out _);
            cart.Add(choices[1], 1, out choices, out _);
            cart.Add(choices[0], 1, out choices, out _);
            var tart = cart.Add(Product(manager, 1, 105));

            // The custard tart comes free with the menu.
            Assert.Equal((ValidationResult.TotalIsGreater, 33.80m, 32.50m), (cart.Validate(), cart.Total, cart.TotalParsed));
            // Copies the server's line prices into the cart, setting the tart to 0. The cart total
            // falls to 32.50 and then validates.
            cart.ApplyLinesParssed();
            Assert.Equal((0m, 32.50m), (tart.UnitPrice, cart.Total));
            Assert.Equal(ValidationResult.OK, cart.Validate());

            // With the steak at 10.00 on the server, its total is 2 × 10.00 + 13.50 = 33.50. That
            // is above the cart's 32.50, hence TotalIsLess.
            Server.ProductStore(1, 101)["Price"] = 10.00m;
            Assert.Equal((ValidationResult.TotalIsLess, 33.50m), (cart.Validate(), cart.TotalParsed));
        }

        [Fact]
        public void Validate_WithLoyalty_GivesTheCard_WhoseVouchersAndPrizesTheOrderTakes()
        {
            var cart = CartAt(1, out var manager);
            cart.SetRestaurant();
            cart.Add(Product(manager, 1, 101), quantity: 2);

            // The loyalty check fills the signed-in client's card and its information, which
            // offers vouchers 501 and 502.
            Assert.Equal(ValidationResult.OK, cart.ValidateWithLoyalty());
            Assert.Equal("2900000000017", cart.LoyaltyCard);
            Assert.Equal(new[] { "501", "502" }, cart.LoyaltyCardInformation.Vouchers.Select(v => v.ID));
            cart.RebateLoyaltyVoucher("501");
            // With voucher 501, the 19.00 order has TotalWithDiscount 14.00.
            Assert.Equal((ValidationResult.OK, 14.00m), (cart.Validate(), cart.TotalWithDiscount));

            // The card is offered only the prizes in stock; the mug (prize 3) is not; voucher 498 was used.
            Assert.True(cart.RebateLoyaltyAllPrizes());
            Assert.Equal(new[] { "1" }, cart.LoyaltyPrizesToRebate);
            Assert.Equal(ValidationResult.OK, cart.Validate());
            cart.LoyaltyPrizesToRebate = new List<string> { "3" };
            Assert.Equal(ValidationResult.LoyaltyProductNotAvailable, cart.Validate());
            // With no prizes selected, voucher 498 is the only rebate left, so LoyaltyVoucherUsed
            // is the result checked.
            cart.LoyaltyPrizesToRebate = null;
            cart.RebateLoyaltyVoucher("498");
            Assert.Equal(ValidationResult.LoyaltyVoucherUsed, cart.Validate());
        }

        [Fact]
        public void Validate_RefusesWhatTheRulesForbid()
        {
            var cart = CartAt(1, out var manager);
            // The checks show up one at a time: no delivery type first, then no products, then
            // deliver-here without a valid table code.
            Assert.Equal(ValidationResult.DeliveryTypeNotDefined, cart.Validate());
            cart.SetRestaurant();
            Assert.Equal(ValidationResult.InvalidProducts, cart.Validate());
            var veal = cart.Add(Product(manager, 1, 102), quantity: 2);
            cart.SetDeliverHere();
            Assert.Equal(ValidationResult.InvalidQRCode, cart.Validate());
            // Even after this table code is read, deliver-here stays InvalidQRCode. Switching back
            // to the restaurant validates.
            manager.ReadQRCode(Code + "1#GF-RIBEIRA-M9");
            Assert.Equal(ValidationResult.InvalidQRCode, cart.Validate());
            cart.SetRestaurant();
            Assert.Equal(ValidationResult.OK, cart.Validate());
            var anonymous = CartAt(1, out var other, false);
            anonymous.SetRestaurant();
            anonymous.Add(Product(other, 1, 101));
            // A cart of an anonymous Manager fails with ErrorUser.
            Assert.Equal(ValidationResult.ErrorUser, anonymous.Validate());

            // One veal steak left: the cart is brought down to the stock.
            Server.ProductStore(1, 102)["Stock"] = 1;
            Assert.Equal(ValidationResult.ProductNotAvailable, cart.Validate());
            // The veal line drops from 2 to 1 to match the server stock. The call reports
            // QuantityChanged, after which the cart validates.
            Assert.Equal(ValidationResult.QuantityChanged, manager.UpdateProductCartDailyStock());
            Assert.Equal(1m, veal.Quantity);
            Assert.Equal(ValidationResult.OK, cart.Validate());

            // The store closed.
            Server.Stores[0].BusinessHours.Clear();
            Assert.Equal(ValidationResult.StoreCommunicationFailure, cart.Validate());
        }

        [Fact]
        public void OrderAndPay_RecordsTheOrderUnpaid_WhichTheHistoryShowsWithItsLines()
        {
            var cart = CartAt(1, out var manager);
            cart.SetRestaurant();
            cart.Add(Product(manager, 1, 101), quantity: 2);
            cart.Add(Product(manager, 1, 103));

            // 2 × 9.50 + 2.00 for product 103 gives 21.00. The server records transaction 5 with
            // payment 3, unpaid. Steak stock drops by 2 to 18. ExternalAccumulator is empty
            // because this is not a table order.
            Assert.Equal(ValidationResult.OK, cart.OrderAndPay(Tomorrow1pm));
            Assert.Equal((5L, 3L, ""), (cart.TransactionId.Value, cart.CurrentPaymentId.Value, cart.ExternalAccumulator));
            var order = Server.Orders.Last();
            Assert.Equal((21.00m, false, 18m), (order.Total, order.Paid, (decimal)Server.ProductStore(1, 101)["Stock"]));

            // History lists the new order 5 first, with status 1 and its two lines. GetTransaction
            // finds it by payment "3" and gives null for "1". The client's history holds three
            // orders: one from store 2 and two with status 4.
            var placed = manager.GetTransactionsHistory().First();
            Assert.Equal((5L, (short)1), (placed.TransactionId, placed.StatusID));
            Assert.Equal(new[] { (101L, 2m, 19.00m), (103L, 1m, 2.00m) }, placed.Products.Select(p => (p.ProductId, p.Quantity, p.Total)));
            Assert.Equal(2, manager.GetTransaction(5, "3").Products.Count);
            Assert.Null(manager.GetTransaction(5, "1"));
            Assert.Equal(2, manager.GetTransactionsHistory(storeID: 2).Single().StoreID);
            Assert.Equal(2, manager.GetTransactionsHistory(statusID: 4).Count);
            Assert.Equal(3, manager.GetTransactionsHistory().Count);
            Assert.Single(manager.GetTransactionsHistory(localID: cart.ID));
            Assert.Single(manager.GetTransactionsHistory(count: 1));

            // An order without payment takes the next number of the same count.
            cart.TransactionId = null;
            Assert.Equal(ValidationResult.OK, cart.Order(Tomorrow1pm));
            // Ordering without payment records an order with no payment id, and the cart gets
            // number 6.
            Assert.Equal(6L, cart.TransactionId);
            Assert.Null(Server.Orders.Last().TransactionPaymentID);
        }

        [Fact]
        public void Order_ForAnHourTheStoreIsClosed_OrAStoreThatTakesNoOrders()
        {
            // CartAt is not used here, so Ribeira keeps its seeded hours. Its products are loaded
            // before its cart is created.
            var manager = SignedIn();
            manager.GetProducts(manager.GetStore(2));
            manager.CreateCart(2);
            var ribeira = manager.CurrentCart;
            ribeira.SetTakAway();
            ribeira.Add(Product(manager, 2, 201));
            // Ribeira closes between lunch and dinner.
            Assert.Equal(ValidationResult.ErrorReservationBusinessHour, ribeira.OrderAndPay(Tomorrow1pm.AddHours(3)));

            // Noite takes no orders.
            var cart = CartAt(3, out manager);
            cart.SetRestaurant();
            cart.Add(Product(manager, 3, 301));
            Assert.Equal(ValidationResult.StoreCommunicationFailure, cart.OrderAndPay(Tomorrow1pm.AddHours(8)));
            Assert.Null(cart.TransactionId);
            // Nothing is recorded: TransactionId stays null, and the server still holds 4 orders.
            Assert.Equal(4, Server.Orders.Count);
        }

        [Fact]
        public void AnOrder_CopiedBackIntoTheCart()
        {
            var manager = SignedIn();
            var ribeira = manager.GetTransactionsHistory(storeID: 2).Single();
            // The client's store-2 order is rebuilt in the current cart for store 2, at a total of
            // 13.70.
            Assert.True(manager.CopyTransactionToCart(ribeira));
            Assert.Equal((2L, 13.70m), (manager.CurrentCart.StoreId, manager.CurrentCart.Total));

            var cart = CartAt(1, out manager);
            cart.SetRestaurant();
            cart.Add(Product(manager, 1, 107), 1, out List<SectionProductObject> choices, out _);
            cart.Add(choices[1], 1, out choices, out _);
            cart.Add(choices[0], 1, out choices, out _);
            cart.OrderAndPay(Tomorrow1pm);
            var lines = cart.Lines.ToList();
            var again = CartAt(1, out var other);
            // Another Manager fetches the placed menu order. ReOrder_v2 and ReOrder each rebuild
            // its three lines (menu, main, drink) at 13.50 in a fresh cart.
            var placed = other.GetTransaction(cart.TransactionId.Value);
            again.ReOrder_v2(placed);
            Assert.Equal((3, 13.50m), (again.Lines.Count, again.Total));
            again = CartAt(1, out _);
            again.ReOrder(placed);
            Assert.Equal((3, 13.50m), (again.Lines.Count, again.Total));

            // The cart's lines into a new cart of the store.
            manager.DeleteCart(1);
            // Store 1's cart is deleted and recreated empty, so the copied lines alone give 13.50.
            manager.CreateCart(1);
            Assert.True(Cart.CopyCart(manager, manager.GetStore(1), lines));
            Assert.Equal(13.50m, manager.CurrentCart.Total);
            // Into the cart of a Manager in English, each line holds that Manager's product.
            var english = NewManager();
            english.SetLanguage(2);
            english.CreateCart(1);
            Assert.True(Cart.CopyCart(english, english.GetStore(1), lines));
            Assert.Equal(new[] { "Alfama set menu", "Veal steak with egg", "Draught beer" }, english.CurrentCart.Lines.Select(l => l.Product.productTranslation.Name));
        }

        [Fact]
        public void TableOrder_GoesOnTheTablesBill_WhichTheClientAsksFor()
        {
            var manager = SignedIn();
            // The table code gives QRCodeTable_OK for store 1. Mesa 1 has bill 101 open at 4.00
            // and no bill request yet.
            var read = manager.ReadQRCode(Code + "1#GF-ALFAMA-M1");
            Assert.Equal((QRCodeResult.ErrorResult.QRCodeTable_OK, 1L), (read.Result, read.Store.store.StoreID));
            var table = manager.GetTableDetails("GF-ALFAMA-M1", 1);
            Assert.Equal((1, "Mesa 1", 101, 4.00), (table.TableNumber, table.TableName, table.Accumulator, table.Total));
            Assert.Null(table.BillRequestDate);

            manager.GetProducts(read.Store);
            manager.CreateCart(1);
            // With deliver-here after the table read, the order goes onto bill 101, which the cart
            // reports as its ExternalAccumulator.
            manager.CurrentCart.SetDeliverHere();
            manager.CurrentCart.Add(Product(manager, 1, 101));
            Assert.Equal(ValidationResult.OK, manager.CurrentCart.OrderAndPay(Tomorrow1pm));
            Assert.Equal("101", manager.CurrentCart.ExternalAccumulator);

            var bill = manager.GetAccumulatorDetails(1);
            // Worked totals: the bill had two of 103 at 2.00, which is 4.00. The 9.50 steak makes
            // 3 items and 13.50, and 103 is still listed first.
            Assert.Equal((101, 3.0, 13.50), (bill.Accumulator, bill.Quantity, bill.Total));
            Assert.Equal(new long?[] { 103, 101 }, bill.Lines.Select(l => l.ProductID));
            Assert.Equal(7001, manager.GetPendingAccumulatorOrder().WinRestProcessID);
            // The table is found by the name "mesa 1" even though it is stored as "Mesa 1".
            Assert.Equal(101, manager.GetAccumulatorDetailsByTableName(1, "mesa 1").Accumulator);
            Assert.True(manager.RequestBill("GF-ALFAMA-M1", 1));
            // Table details fetched by the bill number "101" now carry a BillRequestDate.
            Assert.NotNull(manager.GetTableDetails("101", 1).BillRequestDate);

            // Without a code the table is asked for by its number: Mesa 2 has no bill open.
            manager.CurrentCart.SetTakAway();
            Assert.Empty(manager.GetAccumulatorDetails(1, 2).Lines);
            Assert.False(manager.RequestBill("GF-ALFAMA-M2", 1));
        }

        [Fact]
        public void QRCodes_OfAStoreAndOfAKioskOrder_AndAShoppingCode()
        {
            var manager = NewManager();
            // A numeric store id after the prefix gives Store_OK with that store. A name gives
            // Store_Invalid. A kiosk transaction needs a signed-in client.
            var read = manager.ReadQRCode(Code + "2");
            Assert.Equal((QRCodeResult.ErrorResult.Store_OK, "GalvaFen Ribeira"), (read.Result, read.Store.entity.Name));
            Assert.Equal(QRCodeResult.ErrorResult.Store_Invalid, manager.ReadQRCode(Code + "ribeira").Result);
            Assert.Equal(QRCodeResult.ErrorResult.TransactionKiosque_needLogin, manager.ReadQRCode(Code + "1/3").Result);

            // The kiosk's order becomes the client's.
            manager = SignedIn();
            // Once signed in, reading the kiosk code takes over transaction 3. Its single product,
            // 105, then appears in the client's history.
            read = manager.ReadQRCode(Code + "1/3");
            Assert.Equal((QRCodeResult.ErrorResult.TransactionKiosque_OK, 3L), (read.Result, read.TransactionID));
            Assert.Contains(manager.GetTransactionsHistory(), t => t.Products.Single().ProductId == 105);

            // The shopping code activates only once. Repeating it, or using an unknown code,
            // returns false.
            Assert.True(manager.ActivateShoppingCode("GF-SHOP-7K2P"));
            Assert.False(manager.ActivateShoppingCode("GF-SHOP-7K2P"));
            Assert.False(manager.ActivateShoppingCode("GF-SHOP-0000"));
        }

        /// <summary>
        /// An empty cart of the store, made by a Manager (the demo client signed in) that has the
        /// store's catalogue; every store is open all day, so checks made now find it open.
        /// </summary>
        internal static Cart CartAt(long storeId, out Manager manager, bool signedIn = true)
        {
            // This rewrites every store's hours on the shared server state: seven days from 00:00
            // for 1440 minutes, that is the whole day.
            foreach (var store in Server.Stores)
                store.BusinessHours = Enumerable.Range(0, 7).Select(d => new ApiServer.BusinessHour { DayOfWeek = d, TimeOpen = "00:00:00", WorkingTime = 1440 }).ToList();
            manager = signedIn ? SignedIn() : NewManager();
            // The store's catalogue is loaded before its cart is created.
            manager.GetProducts(manager.GetStore(storeId));
            manager.CreateCart(storeId);
            return manager.CurrentCart;
        }

        static Manager SignedIn()
        {
            var manager = NewManager();
            // The login is asserted, so a later failure cannot come from signing in.
            Assert.True(manager.LoyaltyManager.Login("2900000000017", "Galva2024"));
            return manager;
        }

        internal static SectionProductObject Product(Manager manager, long storeId, long productId)
        {
            // Looks the product up by id within the given store, through that Manager.
            return manager.GetProduct(manager.GetStore(storeId), productId);
        }

        static long[] Ids(IEnumerable<SectionProductObject> products)
        {
            // Product ids in order, for comparing choice lists with arrays.
            return products.Select(p => p.product.ProductID).ToArray();
        }
    }
}
