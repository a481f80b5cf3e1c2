/*
 * Runs the app's payment calls against the hosted API, whose state the tests read and change
 * directly. Most tests start from PayingCart, then call a Cart or Manager pay method and inspect
 * the payment the server holds last in Server.Payments. The server keeps every payment unpaid, so
 * confirmations report waiting or failure. Calling Server.MarkPaid on a transaction id is what
 * turns later confirmations into success. Method builds a store 1 payment method from a type code
 * and a bank name, and Page builds the expected payment page address from the fixture's address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;
using static RestaurantApp.Cart;

namespace GalvaFen.Tests
{
    /// <summary>
    /// Payments through a Manager's own cart and the Manager's pay calls, against the stand-in that
    /// records each payment asked for and keeps it unpaid until the test marks it paid: Alfama
    /// (store 1) with a 10% MB WAY promotion and Mesa 1's open bill of 4.00 €; the kiosk's unpaid
    /// order 3 and the demo client's paid order 1.
    /// </summary>
    public class PaymentsTests : ServerTest
    {
        /// <summary>
        /// The order time is taken relative to today so it never falls in the past. PayingCart
        /// opens every store all day, so 13:00 on any weekday is within business hours.
        /// </summary>
        static readonly DateTime Tomorrow1pm = DateTime.Today.AddDays(1).AddHours(13);
        /// <summary>
        /// Prefix for the table QR codes these tests read. The text appended after it,
        /// "1#GF-ALFAMA-M1", is store 1 and the table token that each table payment later carries
        /// as its TableToken.
        /// </summary>
        const string Code = "https://restaurants.booking.example/";

        /// <summary>
        /// The hosted API's state. The tests read payments, orders and cards from it and change it
        /// through MarkPaid and store hours.
        /// </summary>
        static ApiServer.State Server => ApiServer.ApiHost.State;

        [Fact]
        public void OrderAndPay_WithACard_StaysUnpaid_UntilMarkedPaid_ThenTheCardIsKept()
        {
            var cart = PayingCart(out var manager);
            var stripe = Method(7, "stripe");
            // Stripe reports PaymentFailed here because the server has not marked the payment
            // paid.
            Assert.Equal(ValidationResult.PaymentFailed, cart.OrderAndPayStripe(stripe, "tok_4242", Tomorrow1pm));
            var payment = Server.Payments.Last();
            // The payment matches the cart's transaction and payment ids, type code 7, the token
            // as given, the 19.00 € total of two steaks, and is unpaid.
            Assert.Equal((cart.TransactionId.Value, cart.CurrentPaymentId.Value, 7, "tok_4242", 19.00m, false),
                (payment.TransactionID, payment.TransactionPaymentID, payment.PaymentCode, payment.Token, payment.Total, payment.Paid));
            Assert.Equal(StatusCartEnum.WaitingForPayment, cart.StatusCart);
            // While unpaid, the Manager's confirmation for the same transaction answers wait, not
            // rejected.
            Assert.Equal(PaymentResult.wait, manager.GetPaymentConfirmation(cart.TransactionId.Value, stripe));

            // Only after this does any confirmation for the transaction see it as paid.
            Server.MarkPaid(cart.TransactionId.Value);
            Assert.Equal(PaymentResult.success, cart.GetPaymentConfirmation());
            // A successful confirmation keeps the payment's Reference as the card token stored for
            // that bank.
            Assert.Equal((StatusCartEnum.PaymentOK, payment.Reference), (cart.StatusCart, cart.GetCreditCardTokens(stripe)));
            Assert.Equal(ValidationResult.OK, manager.GetSIBSConfirmation(cart.TransactionId.Value, stripe));
            // Paid, the order takes no other payment.
            Assert.Equal(ValidationResult.TransactionAlreadyPaid, cart.OrderAndPay(Tomorrow1pm, "tok_4242"));
        }

        [Fact]
        public void SibsSeqrAndAlticePay_GiveThePaymentsPage_WithTheSavedCardsOfTheBank()
        {
            var cart = PayingCart(out var manager);
            var sibs = Method(8, "SIBS");
            // One card expired yesterday and one valid for two years. The payment below carries
            // "sibs-1", so the expired card is not the one used.
            manager.SaveCard(new CreditCard { CustomerId = "sibs-old", BankEntity = "SIBS", ExpireDate = DateTime.Today.AddDays(-1) }, "SIBS");
            manager.SaveCard(new CreditCard { CustomerId = "sibs-1", BankEntity = "SIBS", ExpireDate = DateTime.Today.AddYears(2) }, "SIBS");
            // The page is expected for transaction payment 3, the id given to this cart's new
            // payment.
            Assert.Equal(Page(3), cart.GetSibsURL(sibs, Tomorrow1pm));
            Assert.Equal((8, "sibs-1", 19.00m), (Server.Payments.Last().PaymentCode, Server.Payments.Last().Token, Server.Payments.Last().Total));
            // Having a page does not make the payment paid, so paying the SIBS order still fails.
            Assert.Equal(ValidationResult.PaymentFailed, cart.OrderAndPaySibs());

            // A fresh cart for each method keeps the previous cart's transaction out of the next
            // check.
            cart = PayingCart(out _);
            // Seqr's page uses the scheme "seqr" in place of HTTP. This cart's payment gets id 4.
            Assert.Equal(Page(4, "seqr"), cart.GetSeqrURL(Method(9), Tomorrow1pm));
            // Paid, the order takes no other payment and there is no page to give.
            Server.MarkPaid(cart.TransactionId.Value);
            // Once the transaction is paid, asking again for Seqr's page gives null.
            Assert.Null(cart.GetSeqrURL(Method(9), Tomorrow1pm));
            cart = PayingCart(out _);
            // The AlticePay card's CustomerId becomes the payment's token, as the next assertion
            // checks.
            Assert.Equal(Page(5), cart.OrderAndPayAlticePay(Method(11), new CreditCard { CustomerId = "altice-1" }, Tomorrow1pm));
            Assert.Equal((11, "altice-1"), (Server.Payments.Last().PaymentCode, Server.Payments.Last().Token));
        }

        [Fact]
        public void MBWay_TokenWithTheStoresPromotion_ThenThePaymentWithIt()
        {
            var cart = PayingCart(out var manager);
            // The store's MB WAY promotion takes 10% off: 19.00 − 1.90 = 17.10, with the
            // promotion's description returned alongside.
            var token = cart.GetMBWayToken("912345678", out var newTotal, out var description);
            Assert.Equal((17.10m, "10% de desconto a pagar com MB WAY"), (newTotal, description));

            // No payment date was set: the token is sent with now.
            cart.SetPayMethod(Method(12));
            Assert.Equal(ValidationResult.PaymentFailed, cart.OrderAndPayMBWAYToken(token));
            // The recorded token has the shape "#token#digits#text#phone". The pattern checks the
            // MB WAY token and the phone exactly and only the form of the middle parts.
            Assert.Matches("^#" + token + @"#\d+#.+#912345678$", Server.Payments.Last().Token);

            // The Manager's token for a table's bill (4.00 €).
            manager.ReadQRCode(Code + "1#GF-ALFAMA-M1");
            Assert.NotNull(manager.GetMBWayToken(1, "912345678", out newTotal, out _));
            // The same 10% applies to the table's 4.00 € bill: 4.00 − 0.40 = 3.60.
            Assert.Equal(3.60m, newTotal);
            // Store 9 is unknown, so there is no token.
            Assert.Null(manager.GetMBWayToken(9, "912345678", out _, out _));
        }

        [Fact]
        public void TerminalCashAndPayPal_RecordThePayment_WhichTheServerKeepsUnpaid()
        {
            var cart = PayingCart(out var manager);
            // The terminal payment puts the cart in PaymentOK straight away, before any
            // confirmation.
            cart.OrderAndPayMB(Method(4), Tomorrow1pm);
            Assert.Equal(StatusCartEnum.PaymentOK, cart.StatusCart);
            // Unpaid, the confirmations say so; paid, they mark the cart paid.
            Assert.False(cart.ConfirmMBPayment(5501));
            Assert.Equal((5501L, false, StatusCartEnum.PaymentNotOK), (Server.Payments.Last().ProcessID, Server.Payments.Last().Paid, cart.StatusCart));
            Assert.False(cart.ConfirmKioskPayment(5502));
            // The kiosk confirmation stores its own process id on the same transaction's payment.
            Assert.Equal(5502L, Server.Payments.Last().ProcessID);
            Server.MarkPaid(cart.TransactionId.Value);
            // After MarkPaid, both confirmations return true and the cart returns to PaymentOK.
            Assert.True(cart.ConfirmMBPayment(5501) && cart.ConfirmKioskPayment(5502));
            Assert.Equal(StatusCartEnum.PaymentOK, cart.StatusCart);

            cart = PayingCart(out _);
            // The cash amount handed over, 20, is stored as the token with two decimals, "20.00".
            Assert.Equal(ValidationResult.OK, cart.OrderAndPayStoreCash(Method(2), 20, Tomorrow1pm));
            Assert.Equal(("20.00", false), (Server.Payments.Last().Token, Server.Payments.Last().Paid));

            cart = PayingCart(out _);
            Assert.Equal(ValidationResult.OK, cart.OrderAndPayPayPal(Method(13), "pp-token", Tomorrow1pm));
            Assert.Equal((13, false), (Server.Payments.Last().PaymentCode, Server.Payments.Last().Paid));
            // The PayPal address is the server address with payment/paypal and the store id as
            // storeID. Unknown store 9 gives null.
            Assert.Equal(ServerFixture.Address + "payment/paypal?storeID=1", manager.GetPayPalURL(1));
            Assert.Null(manager.GetPayPalURL(9));
        }

        [Fact]
        public void ManagerPays_TheTablesBill_WithEachMethod()
        {
            // A signed-in Manager with no cart: these pay calls pay the table bill read from a QR
            // code.
            var manager = SignedIn();
            // Without a table's code Seqr's pay fails and gives no page.
            var failed = manager.PayWithSeqr(Method(9), Tomorrow1pm);
            Assert.Equal((ValidationResult.StoreCommunicationFailure, null), (failed.Result, failed.Callback));
            manager.ReadQRCode(Code + "1#GF-ALFAMA-M1");

            // The order of these calls fixes the order of the expected results and type codes
            // below.
            var replies = new[]
            {
                manager.PayWithStripe(Method(7), "tok_4242", Tomorrow1pm, false, null, null, null),
                manager.PayWithSIBS(Method(8), Tomorrow1pm),
                manager.PayWithSeqr(Method(9), Tomorrow1pm),
                manager.PayWithMBWay(Method(12), Tomorrow1pm, "912345678"),
                manager.PayWithAlticePay(Method(11), new CreditCard { CustomerId = "altice-1" }, Tomorrow1pm),
                manager.PayWith360City(Method(14), Tomorrow1pm, "912345678"),
            };
            // Stripe, MB WAY and 360City fail while the server keeps them unpaid. SIBS, Seqr and
            // AlticePay answer OK because they hand back a page to pay on.
            Assert.Equal(new[] { ValidationResult.PaymentFailed, ValidationResult.OK, ValidationResult.OK, ValidationResult.PaymentFailed, ValidationResult.OK, ValidationResult.PaymentFailed },
                replies.Select(r => r.Result));
            // Each reply's transaction id is looked up on the server as a string.
            var payments = replies.Select(r => Server.PaymentOf(r.TransactionID.ToString())).ToList();
            Assert.Equal(new int?[] { 7, 8, 9, 12, 11, 14 }, payments.Select(p => p.PaymentCode));
            // Every method pays the table's 4.00 € bill, tagged with the table token, and none is
            // paid yet.
            Assert.All(payments, p => Assert.Equal((4.00m, "GF-ALFAMA-M1", false), (p.Total, p.TableToken, p.Paid)));
            Assert.Equal(Page(replies[2].TransactionPaymentID, "seqr"), replies[2].Callback);
            // Seqr's confirmation fails while its transaction is unpaid, even though its pay call
            // answered OK.
            Assert.Equal(ValidationResult.PaymentFailed, manager.GetSeqrConfirmation(replies[2].TransactionID, Method(9)));

            // Marking only the AlticePay transaction paid makes its confirmation OK.
            Server.MarkPaid(replies[4].TransactionID);
            Assert.Equal(ValidationResult.OK, manager.GetAlticePayConfirmation(replies[4].TransactionID, Method(11)));
        }

        [Fact]
        public void APlacedOrder_PaidByItsTransaction()
        {
            var cart = PayingCart(out _);
            // Transaction 3 is the kiosk's unpaid order of 2.60 €. Its page uses payment id 3.
            Assert.Equal(Page(3), cart.GetSibsURLForTransaction(Method(8), 3));
            Assert.Equal((3L, 8, 2.60m), (Server.Payments.Last().TransactionID, Server.Payments.Last().PaymentCode, Server.Payments.Last().Total));
            Assert.Equal(ValidationResult.OK, cart.RequestToPayWithAltice(3, "altice-1", 11));
            // Paying with Altice gives order 3 a new transaction payment, id 4, carrying the card
            // id as the token.
            Assert.Equal((4L, "altice-1"), (Server.Orders.Single(o => o.TransactionID == 3).TransactionPaymentID, Server.Payments.Last().Token));
            // Transaction 99 does not exist, which is reported as a store communication failure.
            Assert.Equal(ValidationResult.StoreCommunicationFailure, cart.RequestToPayWithAltice(99, null, 11));
        }

        [Fact]
        public void CancelPendingPayment_TheConfirmationThenRejects_AndAPaidOneCannotBe()
        {
            var cart = PayingCart(out var manager);
            // Paying by store card leaves a pending payment that can still be cancelled.
            cart.OrderAndPayStoreCard(Method(3), Tomorrow1pm);
            Assert.True(cart.CancelPendingPayment());
            // After the cancel, confirmation gives rejected rather than wait.
            Assert.Equal(PaymentResult.rejected, manager.GetPaymentConfirmation(cart.TransactionId.Value, Method(3)));

            // Pointing the cart at the demo client's paid order 1 makes the cancel refuse.
            cart.TransactionId = 1;
            cart.CurrentPaymentId = 1;
            Assert.False(cart.CancelPendingPayment());
        }

        [Fact]
        public void Confirmation_OfAnUnknownTransaction_OrOneWithoutPayment_Fails()
        {
            var cart = PayingCart(out var manager);
            // A transaction the server does not know fails confirmation outright.
            Assert.Equal(ValidationResult.PaymentFailed, manager.GetSIBSConfirmation(99, Method(8)));
            // Ordering without paying creates no payment, so confirmation waits and the MB
            // confirmation returns false.
            Assert.Equal(ValidationResult.OK, cart.Order(Tomorrow1pm));
            Assert.Equal(PaymentResult.wait, manager.GetPaymentConfirmation(cart.TransactionId.Value, Method(8)));
            Assert.False(cart.ConfirmMBPayment(5501));
            // From the cart, an unknown transaction gives wait, not a failure.
            cart.TransactionId = 99;
            Assert.Equal(PaymentResult.wait, cart.GetPaymentConfirmation());
        }

        [Fact]
        public void AlticePayCard_RegisteredPaidWithAndDeleted()
        {
            var cart = PayingCart(out var manager);
            // Two years ahead, so the card is not expired when registered.
            var year = DateTime.Today.Year + 2;
            // A valid card gives code 0. The same card with year 2020 gives code 2 and is not
            // stored, as the single card below shows.
            Assert.Equal(0, AlticePay.AddCard(manager, "4111111111111111", "Marta Ribeiro", "123", year, 5, 1, "Visa").code);
            Assert.Equal(2, AlticePay.AddCard(manager, "4111111111111111", "Marta Ribeiro", "123", 2020, 5, 1, "Visa").code);
            var card = Assert.Single(manager.GetCreditCards());
            // The short number is the last four digits. Expiry month 5 of year Y is stored as 1
            // June Y. The card's CustomerId is the token the server keeps for it.
            Assert.Equal(("1111", new DateTime(year, 6, 1), card.CustomerId), (card.ShortCardNumber, card.ExpireDate, Server.AlticePayCards.Single().Token));

            cart.OrderAndPayAlticePay(Method(11), card, Tomorrow1pm);
            var payment = Server.Payments.Last();
            // Paying with the card and the payment's Reference gives that payment's page and
            // stores the card id on the payment.
            Assert.Equal(Page(payment.TransactionPaymentID), manager.PayAlticePayToken(card, payment.Reference));
            Assert.Equal(card.CustomerId, payment.CardToken);

            // Deleting removes the card both locally and on the server. A second delete returns
            // false, and paying with the deleted card gives null.
            Assert.True(AlticePay.DeleteCard(manager, card, 1));
            Assert.Empty(manager.GetCreditCards());
            Assert.Empty(Server.AlticePayCards);
            Assert.False(AlticePay.DeleteCard(manager, card, 1));
            Assert.Null(manager.PayAlticePayToken(card, payment.Reference));
        }

        [Fact]
        public void MobilePayment_MBWayAndSEQR_ConfirmedNotPaid_UntilMarkedPaid()
        {
            // Local document 42 of 12.50 € with pay method code "MBW". The server's document below
            // shows the phone, the total, the id as the string "42" and the method code.
            var payment = new MobilePayment("1", 42, 12.50m, "FT", "MBW", 1, "N");
            var statuses = new List<MobilePayment.PaymentStatusEnum>();
            // Records the status each time the payment reports completion.
            payment.PaymentCompleted += (sender, e) => statuses.Add(payment.PaymentStatus);
            payment.sendMBWAYPayment("912345678");
            var document = Server.MobilePayments.Single();
            Assert.Equal(("912345678", 12.50m, "42", "MBW"), (document.Phone, document.DocumentTotal, document.LocalDocumentID, document.PayMethodCode));

            // The server document is marked paid directly, so the next confirmation reads it as
            // paid.
            document.Paid = true;
            payment.GetSEQRPaymentConfirmation();
            // The send and then the confirmation produce NOK and then OK, in that order.
            Assert.Equal(new[] { MobilePayment.PaymentStatusEnum.NOK, MobilePayment.PaymentStatusEnum.OK }, statuses);

            // A payment never sent has no document.
            var unsent = new MobilePayment("1", 43, 5m, "FT", "SEQR", 1, "N");
            unsent.PaymentCompleted += (sender, e) => statuses.Add(unsent.PaymentStatus);
            // With no document on the server, confirmation reports NOK.
            unsent.GetSEQRPaymentConfirmation();
            Assert.Equal(MobilePayment.PaymentStatusEnum.NOK, statuses.Last());

            // A SEQR payment asks for its page first; the confirmation then names that document.
            var seqr = new MobilePayment("1", 44, 8m, "FT", "SEQR", 1, "N");
            seqr.PaymentCompleted += (sender, e) => statuses.Add(seqr.PaymentStatus);
            // Asking for the SEQR page creates the server document that the confirmation then
            // finds.
            Assert.StartsWith("HTTP://", seqr.GetSEQRPaymentURL());
            // The newest document is the one just created for this payment.
            Server.MobilePayments.Last().Paid = true;
            seqr.GetSEQRPaymentConfirmation();
            Assert.Equal(MobilePayment.PaymentStatusEnum.OK, statuses.Last());
        }

        [Fact]
        public void KeyChain_CardsByBank_PayPalTokensByStore_DefaultMethod_AndTheTablesIds()
        {
            // Key-chain storage needs no signed-in client.
            var manager = NewManager();
            var future = DateTime.Today.AddYears(1);
            manager.SaveCard(new CreditCard { CustomerId = "c1", Description = "Visa", BankEntity = "stripe", ExpireDate = future }, "stripe");
            manager.SaveCard(new CreditCard { CustomerId = "c2", Description = "Multibanco", BankEntity = "SIBS", ExpireDate = future }, "SIBS");
            // c3 expires today, which counts as expired: the expired-only delete below removes it
            // and keeps c2.
            manager.SaveCard(new CreditCard { CustomerId = "c3", Description = "Antigo", BankEntity = "SIBS", ExpireDate = DateTime.Today }, "SIBS");
            // Cards are filtered by the bank they were saved under.
            Assert.Equal(new[] { "c1" }, manager.GetCreditCards("stripe").Select(c => c.CustomerId));
            Assert.Equal(3, manager.GetCreditCards().Count);
            manager.DeleteAllCards("SIBS", expiredOnly: true);
            // Deleting by CustomerId alone is enough to remove c1.
            manager.DeleteCard(new CreditCard { CustomerId = "c1" }, 1);
            Assert.Equal(new[] { "c2" }, manager.GetCreditCards().Select(c => c.CustomerId));
            manager.DeleteAllCards();
            Assert.Empty(manager.GetCreditCards());

            manager.SavePayPalToken(new PayPalToken { StoreID = 1, Email = "marta.ribeiro@example.com", Token = "pp-1" }, 1);
            manager.SavePayPalToken(new PayPalToken { StoreID = 2, Email = "marta.ribeiro@example.com", Token = "pp-2" }, 2);
            // PayPal tokens are kept per store. With no store given, all of them are returned.
            Assert.Equal(new[] { "pp-1" }, manager.GetPayPalTokens(1).Select(t => t.Token));
            Assert.Equal(2, manager.GetPayPalTokens().Count);

            manager.SetDefaultPayMethodType(PaymentMethodStore.PayMethodType.MBWAY_DPG);
            Assert.Equal(PaymentMethodStore.PayMethodType.MBWAY_DPG, manager.GetDefaultPayMethodType());

            // The table token and process id round-trip, and each reads back null after its
            // delete.
            manager.SaveAccumulatorToken("GF-ALFAMA-M1");
            manager.SaveWinRestProcessID(7001);
            Assert.Equal(("GF-ALFAMA-M1", 7001L), (manager.GetAccumulatorToken(), manager.GetWinRestProcessID()));
            manager.DeleteAccumulatorToken();
            manager.DeleteWinRestProcessID();
            Assert.Null(manager.GetAccumulatorToken());
            Assert.Null(manager.GetWinRestProcessID());
        }

        /// <summary>
        /// A signed-in client's cart at Alfama with two steaks (19.00 €), every store open all day
        /// so an order for tomorrow finds it open.
        /// </summary>
        static Cart PayingCart(out Manager manager)
        {
            // Days 0 to 6, open from midnight for 1440 minutes, 24 × 60, so every store is open
            // whenever an order is placed.
            foreach (var store in Server.Stores)
                store.BusinessHours = Enumerable.Range(0, 7).Select(d => new ApiServer.BusinessHour { DayOfWeek = d, TimeOpen = "00:00:00", WorkingTime = 1440 }).ToList();
            manager = SignedIn();
            // Products must be loaded before product 101 can be looked up. The cart is created and
            // set to the restaurant before the steaks are added.
            manager.GetProducts(manager.GetStore(1));
            manager.CreateCart(1);
            manager.CurrentCart.SetRestaurant();
            manager.CurrentCart.Add(manager.GetProduct(manager.GetStore(1), 101), quantity: 2);
            return manager.CurrentCart;
        }

        static Manager SignedIn()
        {
            var manager = NewManager();
            // The seed's demo card number and password. Every payment test depends on this login
            // succeeding.
            Assert.True(manager.LoyaltyManager.Login("2900000000017", "Galva2024"));
            return manager;
        }

        static PaymentMethodStore Method(int code, string bank = null)
        {
            // The bank name fills both ExternalAPI and ExternalAPIKey, and both stay null when no
            // bank is given.
            return new PaymentMethodStore { StoreId = 1, MethodTypeId = code, ExternalAPI = bank, ExternalAPIKey = bank };
        }

        /// <summary>The address of the payment's page, as the stand-in gives it (Seqr's with its own scheme).</summary>
        static string Page(long transactionPaymentId, string scheme = "HTTP")
        {
            // Replaces the fixture address's first four characters with the scheme and appends
            // payment/ and the id. For example, Page(4, "seqr") is "seqr", then the rest of the
            // address, then "payment/4".
            return scheme + ServerFixture.Address.Substring(4) + "payment/" + transactionPaymentId;
        }
    }
}
