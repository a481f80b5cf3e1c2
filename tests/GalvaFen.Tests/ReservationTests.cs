/*
 * Tests the reservation, resource, delivery-slot and queue calls of a Manager signed in as the
 * demo client, against the test API server reset to its seed by ServerTest. Each test signs in
 * through SignedIn, acts, then reads back through the same manager or checks
 * ApiServer.ApiHost.State directly. The slot tests share Tomorrow8pm and FreeSlots, which look
 * only at store 2 for tomorrow. The cart tests create cart 1, fill it and book through
 * OrderAndPay, then delete and recreate the cart for a second case.
 */
using System;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// Table reservations, resource reservations, delivery slots and queue tickets, through a
    /// signed-in Manager against the stand-in's seed: GalvaFen Ribeira (store 2) holds 10 people a
    /// slot and has 6 booked tomorrow at 20:00; the demo client has resource bookings in Alfama
    /// (store 1), whose table queue has tickets 41 and 42 waiting.
    /// </summary>
    public class ReservationTests : ServerTest
    {
        /// <summary>
        /// Computed once, when the class is first used; every slot check aims at tomorrow's 20:00.
        /// </summary>
        static readonly DateTime Tomorrow8pm = DateTime.Today.AddDays(1).AddHours(20);

        [Fact]
        public void ReservationWithPhone_TakesItsSlot_AndReadsBack()
        {
            var manager = SignedIn();
            // 6 of the 10 places are booked, so 4 more still fit.
            Assert.Contains(Tomorrow8pm, FreeSlots(manager, 4));

            // Booking 4 fills the slot: 6 + 4 = 10.
            Assert.Equal(Reservation.ReservationResult.OK, manager.NewReservation(manager.GetStore(2), "Marta", Tomorrow8pm, 4, "Janela", "912345678"));

            // The slot is now full, so not even one person fits.
            Assert.DoesNotContain(Tomorrow8pm, FreeSlots(manager, 1));
            var made = Assert.Single(manager.GetReservations(sinceDate: DateTime.Today));
            Assert.Equal((2L, Tomorrow8pm, (short)4, "912345678", false), (made.StoreID, made.Date, made.People, made.Phone, made.Cancelled));
            // The unfiltered list holds one more reservation than the list since today.
            Assert.Equal(2, manager.GetReservations().Count);
            // Reading by ID gives back the one reservation, with the same confirmation.
            Assert.Equal(made.Confirmation, Assert.Single(manager.GetReservations(made.ReservationID)).Confirmation);
        }

        [Fact]
        public void ReservationWithPayment_PlacesTheCartsOrderForItsDate_UnpaidAndReadBack()
        {
            var manager = SignedIn();
            manager.CreateCart(1);
            var cart = manager.CurrentCart;
            cart.Add(OrdersTests.Product(manager, 1, 101), quantity: 2);
            cart.Add(OrdersTests.Product(manager, 1, 103));
            var date = DateTime.Today.AddDays(1).AddHours(13);
            // The table reservation is set on the cart, so OrderAndPay books the table and the
            // order together for date.
            cart.SetTableReservation("Marta", date, 2, null);

            Assert.Equal(Cart.ValidationResult.OK, cart.OrderAndPay(date));

            // A payment callback is set and the payment is still waiting, so nothing is paid yet.
            Assert.NotNull(cart.Callback);
            Assert.Equal(Cart.PaymentResult.wait, cart.GetPaymentConfirmation());
            var made = manager.GetReservations(sinceDate: DateTime.Today).Single();
            Assert.Equal((cart.TransactionId, date), (made.TransactionID, made.Date));
            // The transaction lists each product once, in the order added, even though 101 was
            // added with quantity 2.
            Assert.Equal(new long[] { 101, 103 }, manager.GetTransaction(cart.TransactionId.Value).Products.Select(p => p.ProductId));
            var order = ApiServer.ApiHost.State.Orders.Last();
            // The order carries the reservation's date and is stored unpaid.
            Assert.Equal((date, 21.00m, false), (order.OrderDate, order.Total, order.Paid));

            // Ribeira's francesinha is not sold at Alfama: neither the order nor the table is booked.
            manager.DeleteCart(1);
            manager.CreateCart(1);
            cart.Add(new SectionProductObject { product = new SectionProduct { ProductID = 201 }, productStore = new SectionProductStore { ProductID = 201, StoreID = 1 } });
            cart.SetTableReservation("Marta", date.AddDays(1), 2, null);
            Assert.NotEqual(Cart.ValidationResult.OK, cart.OrderAndPay(date.AddDays(1)));
            // The refused order booked no table either, so only the first reservation is there.
            Assert.Single(manager.GetReservations(sinceDate: DateTime.Today));
        }

        [Fact]
        public void ResourceLinesOfTheCart_AreBookedWithTheOrder_UnlessTheResourceIsTaken()
        {
            var manager = SignedIn();
            manager.CreateCart(1);
            var cart = manager.CurrentCart;
            cart.SetRestaurant();
            var day = DateTime.Today.AddDays(3);
            // A resource line for table 13 with period 2, from day to the day after.
            cart.Add(Terrace(13, 2, out var dinner), dinner, day, day.AddDays(1));
            // A product ordered with it.
            cart.Add(OrdersTests.Product(manager, 1, 101));

            Assert.Equal(Cart.ValidationResult.OK, cart.OrderAndPay(DateTime.Today.AddDays(1).AddHours(13)));

            // The resource reservation with the highest ID is the one just made.
            var booked = manager.GetResourceReservations().OrderBy(r => r.ResourceReservationID).Last();
            var detail = manager.GetResourceReservation(booked.ResourceReservationID).Details.Single();
            // 16.00 is twice the period's 8.00 set in Terrace, for a detail running from day to
            // the next day.
            Assert.Equal((13L, 2L, day, day.AddDays(1), (decimal?)16.00m), (detail.ResourceMatrixID, detail.ResourcePeriodID, detail.StartDate, detail.EndDate, detail.Price));

            // E2 is booked by someone else for that dinner.
            manager.DeleteCart(1);
            manager.CreateCart(1);
            cart.SetRestaurant();
            cart.Add(Terrace(12, 2, out dinner), dinner, day, day);
            // Table 12 is already taken for that period, so the whole order is refused as not
            // available.
            Assert.Equal(Cart.ValidationResult.ProductNotAvailable, cart.OrderAndPay(DateTime.Today.AddDays(1).AddHours(13)));
            // The two seeded reservations plus the one booked above; the refused order added none.
            Assert.Equal(3, manager.GetResourceReservations().Count);
        }

        [Fact]
        public void FullSlot_RefusesTheReservation()
        {
            var manager = SignedIn();

            Assert.Equal(Reservation.ReservationResult.Error, manager.NewReservation(manager.GetStore(2), "Marta", Tomorrow8pm, 5, null, "912345678"));

            Assert.DoesNotContain(Tomorrow8pm, FreeSlots(manager, 5));
            Assert.Empty(manager.GetReservations(sinceDate: DateTime.Today));
        }

        [Fact]
        public void CancelledReservation_ShowsCancelled_AndFreesItsSlot()
        {
            var manager = SignedIn();
            manager.NewReservation(manager.GetStore(2), "Marta", Tomorrow8pm, 4, null, "912345678");
            var made = manager.GetReservations(sinceDate: DateTime.Today).Single();

            Assert.True(manager.CancelReservation(made.ReservationID));

            Assert.True(manager.GetReservations(made.ReservationID).Single().Cancelled);
            Assert.Contains(Tomorrow8pm, FreeSlots(manager, 4));
        }

        [Fact]
        public void ResourceReservations_ReadBack_AndADetailMovesOnlyToAFreeResource()
        {
            var manager = SignedIn();
            Assert.Equal(2, manager.GetResourceReservations().Count);
            // Of the demo client's two seeded resource reservations, only one is dated from today
            // on.
            var coming = manager.GetResourceReservations(DateTime.Today).Single();
            // Its details are 1 and 2, the IDs used below.
            Assert.Equal(new long[] { 1, 2 }, manager.GetResourceReservation(coming.ResourceReservationID).Details.Select(d => d.ResourceReservationDetailID));

            // Table E2 is booked by someone else for that dinner; E3 is free.
            Assert.False(manager.ChangeResourceReservationDetail(1, 12));
            // Detail 1 moves to the free table 13 and reads back there.
            Assert.True(manager.ChangeResourceReservationDetail(1, 13));
            Assert.Equal(13, manager.GetReservationDetail(1).ResourceMatrixID);

            // Cancelling detail 2 keeps it, marked cancelled.
            Assert.True(manager.CancelResourceReservationDetail(2));
            Assert.True(manager.GetReservationDetail(2).Cancelled);
        }

        [Fact]
        public void DeliverySlots_AndTheSlotsAvailableForTheCartsTotal()
        {
            var manager = SignedIn();
            var store = manager.GetStore(2);
            // Store 2 has two slot kinds, lunch and then dinner.
            Assert.Equal(new[] { "Almoço", "Jantar" }, manager.GetDeliverySlots(store).Select(s => s.Name));
            manager.CreateCart(2);
            // The product is added with 12m, the cart total the comment below works from.
            manager.CurrentCart.Add(new SectionProductObject { product = new SectionProduct { ProductID = 10 }, productStore = new SectionProductStore { ProductID = 10, StoreID = 2 } }, 12m);

            // 12 € reaches only lunch, with its delivery fee; 35 € reaches both, lunch without the fee.
            var lunch = Assert.Single(manager.GetDeliverySlotsAvailable(store));
            // Lunch is slot type 1, and its fee comes as delivery product 900.
            Assert.Equal(((int?)1, (long?)900), (lunch.DeliverySlotTypeId, lunch.DeliveryProductId));
            // The static call takes the total directly: at 35, lunch has no fee and dinner carries
            // product 900.
            Assert.Equal(new long?[] { null, 900 }, DeliverySlotsAvailable.GetDeliverySlotsAvailable(manager, store, 35m).Select(s => s.DeliveryProductId));
        }

        [Fact]
        public void QueueTicket_GetsTheNextNumber_AndMovesUpAsTicketsBeforeItAreCalled()
        {
            var manager = SignedIn();
            // The first queue zone of store 1 is its table queue.
            var zone = manager.GetQueueZones(1).First();
            Assert.Equal("Mesas", zone.Name);

            var ticket = manager.TakeQueueTicket(zone.QueueZoneID, 3);
            // Tickets 41 and 42 are waiting, so the new ticket is 43, for 3 people, third in line.
            Assert.Equal((43, (int?)3, 3), (ticket.Number, ticket.People, ticket.Position));
            // A ticket taken without a people count gets 44.
            Assert.Equal(44, manager.TakeQueueTicket(zone.QueueZoneID).Number);

            // The store calls number 41.
            ApiServer.ApiHost.State.QueueTickets.Single(t => t.Number == 41).Called = true;
            // With 41 called, only 42 is ahead, so the position drops to 2.
            Assert.Equal(2, manager.GetQueueTicket(ticket.QueueTicketID).Position);
            // The client's tickets in store 1 are the two just taken.
            Assert.Equal(new[] { 43, 44 }, manager.GetQueueTickets(1).Select(t => t.Number));
        }

        static Manager SignedIn()
        {
            var manager = NewManager();
            // The seeded demo client's card and password.
            Assert.True(manager.LoyaltyManager.Login("2900000000017", "Galva2024"));
            return manager;
        }

        static RestaurantApp.Model.ResourceMatrix Terrace(long table, long periodId, out RestaurantApp.Model.ResourcePeriod period)
        {
            // A single period priced 8.00 and marked Selected, also handed back through out for
            // the cart's Add.
            period = new RestaurantApp.Model.ResourcePeriod { ResourcePeriodID = periodId, Price = 8.00m, Selected = true };
            return new RestaurantApp.Model.ResourceMatrix { ResourceMatrixID = table, Resource = new ResourceObject { ResourcesPeriod = new System.Collections.Generic.List<RestaurantApp.Model.ResourcePeriod> { period } }, Zone = new RestaurantApp.Model.ResourceZone() };
        }

        static System.Collections.Generic.List<DateTime> FreeSlots(Manager manager, short people)
        {
            // Store 2, with tomorrow's date as both the start and the end.
            return manager.GetReservationFreeSlots(2, Tomorrow8pm.Date, Tomorrow8pm.Date, people);
        }
    }
}
