// Stands in for the restaurant platform's payment routes (api/transaction/pay, api/transaction/payment/…,
// the MB WAY token and PayPal address, api/payment/cancel, Altice Pay's card registration under
// api/client/…) and for the mobile payment service (mobilepayment/RestServer/index.php), at the
// paths the client library's Cart, Manager, AlticePay and MobilePayment use. The payment services
// themselves are not rebuilt: each payment asked for is recorded against its order (or the table's
// bill) with its method and total and answered pending; it stays unpaid until a test marks it paid.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class PaymentsApi
    {
        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api/transaction");
            var client = SignedIn(app.MapGroup("api/client"));

            // A payment for a placed order (TransactionId), or for the bill open on the table its
            // QR code (AccumulatorToken) or accumulator number (WinrestAccumulator) names.
            api.MapPost("pay", async Task<IResult> (HttpContext c) =>
            {
                var request = await Body(c.Request);
                var transactionId = (long?)request["TransactionId"];
                if (transactionId != null)
                {
                    var order = State.Orders.FirstOrDefault(o => o.TransactionID == transactionId);
                    if (order == null)
                        return Error(StatusCodes.Status404NotFound, "No such transaction");
                    if (order.Paid)
                        return Json(new { ErrorCode = 210, ErrorMessage = "The transaction is paid", ErrorObject = new { ShortTransactionId = order.TransactionID.ToString() } }, StatusCodes.Status400BadRequest);
                    var payment = Ask(order.TransactionID, order.StoreID, order.ClientID, request, order.Total);
                    order.TransactionPaymentID = payment.TransactionPaymentID;
                    return Json(OrderReply(c, payment, State.Table(order.StoreID, order.TableToken), order.LoyaltyToken, order.WinRestProcessID));
                }
                var table = State.Table((long?)request["StoreId"], (string)request["AccumulatorToken"] ?? (string)request["WinrestAccumulator"]);
                if (table == null)
                    return Error(StatusCodes.Status400BadRequest, "O código QR não é de uma mesa da loja", 241);
                if (table.WinRestProcessID == null)
                    return Error(StatusCodes.Status409Conflict, "The table has no open bill");
                var bill = Ask(State.NewTransactionID(), table.StoreID, State.ClientByToken(Bearer(c))?.ClientID, request, State.OnTable(table).Sum(o => o.Total));
                bill.TableToken = table.Token;
                return Json(OrderReply(c, bill, table, (string)request["LoyaltyToken"], table.WinRestProcessID));
            });

            // The transaction's latest payment; attempts (the app's retry count) is answered at
            // once with the state as it is.
            api.MapGet("payment/get", (HttpContext c) => Known(State.PaymentOf(Query(c, "transactionId")), p => Json(Status(p))));
            // A kiosk's or an MB terminal's process that took the payment; the state is still the
            // payment service's.
            api.MapPost("payment/mbconfirmation", (HttpContext c) => Confirm(c));
            api.MapPost("payment/KioskConfirmation", (HttpContext c) => Confirm(c));
            // The Altice Pay card the payer chose on the payment's page.
            api.MapPost("payment/payAlticePayToken", (HttpContext c) =>
            {
                var card = State.AlticePayCards.FirstOrDefault(x => x.Token == Query(c, "tokenCard"));
                return Known(card == null ? null : State.Payments.FirstOrDefault(p => p.Reference == Query(c, "token")), p =>
                {
                    p.CardToken = card.Token;
                    return Json(new { Callback = Callback(c, p) });
                });
            });

            // The total to pay with MB WAY after the store's promotion: of the total given, or of
            // the bill open on the table the QR code names.
            api.MapGet("GetMBWayTokenWihtPromotion", (HttpContext c) =>
            {
                var store = State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(c, "storeId"));
                var table = store == null ? null : State.Table(store.StoreID, Query(c, "accumulatorToken"));
                decimal? total = decimal.TryParse(Query(c, "total"), NumberStyles.Number, CultureInfo.InvariantCulture, out var given) ? given
                    : table == null ? null : State.OnTable(table).Sum(o => o.Total);
                if (store == null || total == null)
                    return Error(StatusCodes.Status404NotFound, store == null ? "No such store" : "A total or a table's code is required");
                var promotion = State.MBWayPromotions.FirstOrDefault(p => p.StoreID == store.StoreID);
                return Json(new
                {
                    Token = State.NewToken(),
                    NewTotal = Math.Round(total.Value * (100 - (promotion?.Percentage ?? 0)) / 100, 2),
                    Description = promotion?.Description ?? "",
                });
            });
            // The address of the store's PayPal page.
            api.MapGet("getpaypalurl", (HttpContext c) =>
            {
                var store = State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(c, "storeID"));
                return store == null ? Error(StatusCodes.Status404NotFound, "No such store") : Json($"{c.Request.Scheme}://{c.Request.Host}/payment/paypal?storeID={store.StoreID}");
            });

            // A pending payment withdrawn; a paid one cannot be.
            app.MapPost("api/payment/cancel", (HttpContext c) => Known(
                State.Payments.FirstOrDefault(p => p.TransactionID.ToString() == Query(c, "transactionId") && p.TransactionPaymentID.ToString() == Query(c, "transactionPaymentId")), p =>
                {
                    if (p.Paid)
                        return Error(StatusCodes.Status409Conflict, "The payment is paid");
                    p.Cancelled = true;
                    return Json(true);
                }));

            // A card registered with Altice Pay for the signed-in client: a valid number not expired.
            client.MapPost("AlticePayRegisterCard", async Task<IResult> (HttpContext c) =>
            {
                var card = await Body(c.Request);
                var number = (string)card["number"] ?? "";
                var expires = DateTime.TryParseExact((string)card["valdate"], "M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var month) ? month.AddMonths(1) : DateTime.MinValue;
                var valid = Regex.IsMatch(number, @"^\d{13,19}$");
                if (!valid || expires <= DateTime.Today)
                    return Json(valid ? new { code = 2, message = "Cartão expirado" } : new { code = 1, message = "Número de cartão inválido" }, StatusCodes.Status404NotFound);
                var registered = new AlticePayCard { Token = State.NewToken(), ClientID = ClientOf(c).ClientID, Name = (string)card["name"], Last4 = number.Substring(number.Length - 4), ExpireDate = expires };
                State.AlticePayCards.Add(registered);
                return Json(new { token = registered.Token, last4 = registered.Last4 });
            });
            client.MapPost("AlticePayDeleteCard", (HttpContext c) =>
            {
                var card = State.AlticePayCards.FirstOrDefault(x => x.ClientID == ClientOf(c).ClientID && x.Token == Query(c, "alticePayCardToken"));
                if (card == null)
                    return Error(StatusCodes.Status404NotFound, "The client has no such card");
                State.AlticePayCards.Remove(card);
                return Json(new { code = 0, message = "OK" });
            });

            // The mobile payment service: one address, the form's method says what is asked. It
            // answers "\nget" and the JSON; a document's result is 1 paid, 2 not paid (so for a
            // document it does not know).
            app.MapPost("mobilepayment/RestServer/index.php", async Task<IResult> (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                if (form["method"] == "sendPaymentMBWAY" || form["method"] == "getSEQRPaymentURL")
                {
                    var document = new MobilePaymentDocument
                    {
                        DocumentId = State.MobilePayments.Count + 1,
                        LocalStoreID = form["localStoreID"],
                        LocalDocumentID = form["localDocumentID"],
                        DocumentTotal = decimal.Parse(form["documentTotal"], CultureInfo.InvariantCulture),
                        PayMethodCode = form["payMethodCode"],
                        Phone = form["$phone"],
                    };
                    State.MobilePayments.Add(document);
                    // A SEQR payment is made on its page, which is not served.
                    var url = form["method"] == "getSEQRPaymentURL" ? $"HTTP://{c.Request.Host}/mobilepayment/seqr/{document.DocumentId}" : null;
                    return Results.Content("\nget" + JsonConvert.SerializeObject(new { documentId = document.DocumentId, url }), "text/html");
                }
                var found = State.MobilePayments.FirstOrDefault(d => d.DocumentId.ToString() == form["documentId"]);
                return Results.Content("\nget" + JsonConvert.SerializeObject(new { result = found?.Paid == true ? 1 : 2 }), "text/html");
            });
        }

        /// <summary>Records a payment asked for the transaction, pending, with the request's method and token.</summary>
        internal static Payment Ask(long transactionId, long storeId, long? clientId, JObject request, decimal total, long? transactionPaymentId = null)
        {
            var payment = new Payment
            {
                TransactionPaymentID = transactionPaymentId ?? State.NewTransactionPaymentID(),
                TransactionID = transactionId,
                StoreID = storeId,
                ClientID = clientId,
                PaymentCode = (int?)request["PaymentCode"],
                Token = (string)request["Token"],
                Total = total,
                Date = DateTime.Now,
                Reference = State.NewToken(),
            };
            State.Payments.Add(payment);
            return payment;
        }

        /// <summary>
        /// What an order reply tells of its payment: the page the payer opens (its scheme in capitals,
        /// as SEQR's codes write it), the payment's short id and its token at the payment service.
        /// </summary>
        internal static JObject PaymentReply(HttpContext c, Payment payment)
        {
            return JObject.FromObject(new { Callback = Callback(c, payment), ShortTransactionId = payment.TransactionID.ToString(), Token = payment.Reference });
        }

        static JObject OrderReply(HttpContext c, Payment payment, Table table, string loyaltyToken, long? winRestProcessId)
        {
            var reply = JObject.FromObject(new
            {
                TransactionId = payment.TransactionID,
                TransactionPaymentId = payment.TransactionPaymentID,
                ExternalAccumulator = table?.Accumulator.ToString(),
                LoyaltyToken = loyaltyToken,
                WinRestProcessID = winRestProcessId,
            });
            reply.Merge(PaymentReply(c, payment));
            return reply;
        }

        static string Callback(HttpContext c, Payment payment)
        {
            return $"HTTP://{c.Request.Host}/payment/{payment.TransactionPaymentID}";
        }

        /// <summary>The payment's state; once paid, Token is the payer's card or account at the payment service, to pay with again.</summary>
        static object Status(Payment p)
        {
            return new
            {
                TransactionId = p.TransactionID,
                p.Paid,
                LatestResultCode = p.Paid ? "PAID" : p.Cancelled ? "CANCELED" : "PENDING",
                ShortTransactionId = p.TransactionID.ToString(),
                Token = p.Paid ? p.Reference : null,
                Value = p.Total,
            };
        }

        /// <summary>The payment the identifier (its token at the payment service) and id name, with the process that confirmed it.</summary>
        static IResult Confirm(HttpContext c)
        {
            return Known(State.Payments.FirstOrDefault(p => p.Reference == Query(c, "identifier") && p.TransactionPaymentID.ToString() == Query(c, "transactionPaymentId")), p =>
            {
                p.ProcessID = long.TryParse(Query(c, "processID"), out var process) ? process : null;
                return Json(Status(p));
            });
        }

        static IResult Known(Payment payment, Func<Payment, IResult> answer)
        {
            return payment == null ? Error(StatusCodes.Status404NotFound, "No such payment") : answer(payment);
        }
    }
}
