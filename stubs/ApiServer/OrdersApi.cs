// Stands in for the restaurant platform's API server (api/transaction/…): checks and prices a cart's
// order from the store's catalogue (validate, validateWithLoyalty), places it (order, orderandpay;
// the payment asked for stays unpaid; its resource lines become a booking), reads the client's
// orders back (get, history), gives a kiosk's order to the client who scans it (SetClient), serves the stores' tables and their accumulators
// (table details, accumulator details, the bill asked for), and activates a shopping's codes
// (api/client/logistic/activatecode/…), at the paths the client library's Cart and Manager use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class OrdersApi
    {
        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api/transaction");
            var client = SignedIn(app.MapGroup("api/transaction"));

            api.MapPost("validate", async Task<IResult> (HttpContext c) => await Validate(c, false));
            api.MapPost("validateWithLoyalty", async Task<IResult> (HttpContext c) => await Validate(c, true));
            api.MapPost("order", async Task<IResult> (HttpContext c) => await Place(c, false));
            api.MapPost("orderandpay", async Task<IResult> (HttpContext c) => await Place(c, true));

            client.MapGet("get", (HttpContext c) =>
            {
                var found = State.Orders.FirstOrDefault(o => o.ClientID == ClientOf(c).ClientID && o.TransactionID.ToString() == Query(c, "transactionID")
                    && (Query(c, "paymentidentifier") == null || o.TransactionPaymentID.ToString() == Query(c, "paymentidentifier")));
                return found == null ? Error(StatusCodes.Status404NotFound, "No such transaction") : Json(TransactionReply(found));
            });
            // The client's orders, newest first, count of them (20 when not given).
            client.MapGet("history", (HttpContext c) =>
            {
                var count = int.TryParse(Query(c, "count"), out var n) ? n : 20;
                return Json(State.Orders
                    .Where(o => o.ClientID == ClientOf(c).ClientID
                        && (Query(c, "transactionId") == null || o.TransactionID.ToString() == Query(c, "transactionId"))
                        && (Query(c, "localAppId") == null || string.Equals(o.LocalAppId, Query(c, "localAppId"), StringComparison.OrdinalIgnoreCase))
                        && (Query(c, "storeID") == null || o.StoreID.ToString() == Query(c, "storeID"))
                        && (Query(c, "statusID") == null || o.StatusID.ToString() == Query(c, "statusID")))
                    .OrderByDescending(o => o.Date)
                    .Take(count)
                    .Select(TransactionReply));
            });
            // An order placed with no client (at a kiosk) becomes the signed-in client's.
            client.MapPost("SetClient", (HttpContext c) =>
            {
                var found = State.Orders.FirstOrDefault(o => o.TransactionID.ToString() == Query(c, "transactionID"));
                if (found == null)
                    return Error(StatusCodes.Status404NotFound, "No such transaction");
                if (found.ClientID != null && found.ClientID != ClientOf(c).ClientID)
                    return Error(StatusCodes.Status409Conflict, "The transaction is another client's");
                found.ClientID = ClientOf(c).ClientID;
                return Json(true);
            });

            api.MapGet("gettabledetails", (HttpContext c) => AtTable(State.Table(StoreID(c), Query(c, "accumulator")), table => Json(new
            {
                table.StoreID,
                table.TableNumber,
                table.TableName,
                table.Accumulator,
                Total = State.OnTable(table).Sum(o => o.Total),
                table.BillRequestDate,
            })));
            // A table by its token (the QR code) or, in a store, by its number; what its open bill holds.
            api.MapGet("GetAccumulatorDetails", (HttpContext c) => AtTable(
                Query(c, "accumulatorToken") != null ? State.Table(StoreID(c), Query(c, "accumulatorToken"))
                    : State.Tables.FirstOrDefault(t => t.StoreID == StoreID(c) && t.TableNumber.ToString() == Query(c, "tableNumber")),
                table => Json(AccumulatorReply(c, table))));
            api.MapGet("GetAccumulatorDetailsByTableName", (HttpContext c) => AtTable(
                State.Tables.FirstOrDefault(t => t.StoreID == StoreID(c) && string.Equals(t.TableName, Query(c, "TableName"), StringComparison.OrdinalIgnoreCase)),
                table => Json(AccumulatorReply(c, table))));
            api.MapPost("requestbill", (HttpContext c) => AtTable(State.Table(StoreID(c), Query(c, "accumulator")), table =>
            {
                if (table.WinRestProcessID == null)
                    return Error(StatusCodes.Status409Conflict, "The table has no open bill");
                table.BillRequestDate = DateTime.Now;
                return Json(true);
            }));

            SignedIn(app.MapGroup("api/client/logistic")).MapPost("activatecode/{code}", (HttpContext c, string code) =>
            {
                var found = State.ShoppingCodes.FirstOrDefault(s => string.Equals(s.Code, code, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    return Error(StatusCodes.Status404NotFound, "No such code");
                if (found.ClientID != null)
                    return Error(StatusCodes.Status409Conflict, "The code was activated already");
                found.ClientID = ClientOf(c).ClientID;
                found.ActivationDate = DateTime.Now;
                return Json(true);
            });
        }

        /// <summary>
        /// The order priced line by line from the store's catalogue, with the discounts its loyalty
        /// card gives; with loyalty, also the card's information on a new loyalty transaction.
        /// </summary>
        static async Task<IResult> Validate(HttpContext c, bool withLoyalty)
        {
            var order = await Body(c.Request);
            var (store, client, refusal) = Caller(c, order);
            if (refusal != null)
                return refusal;
            var priced = Price(store, order, (DateTime?)order["Date"] ?? DateTime.Now, out refusal);
            if (refusal != null)
                return refusal;
            var reply = new JObject
            {
                ["Products"] = new JArray(priced.Lines.Select(l => new JObject { ["ID"] = l.Line["ID"], ["ProductId"] = l.Line["ProductId"], ["Quantity"] = l.Line["Quantity"], ["Value"] = l.Value })),
                ["ClientLoyaltyCard"] = client?.ExternalCardID,
                ["InvalidVouchers"] = priced.InvalidVouchers.Count == 0 ? null : string.Join(",", priced.InvalidVouchers),
                ["LoyaltyToken"] = order["LoyaltyToken"],
                ["Discount"] = priced.Discount,
                ["DiscountType"] = 2,
                ["DiscountValue"] = priced.Discount,
                ["DiscountLoyalty"] = priced.DiscountLoyalty,
                ["DiscountInPercentage"] = priced.Percentage,
                ["DiscountLoyaltyPaymethod"] = 0m,
            };
            var card = priced.Card ?? State.CardByCode(client?.ExternalCardID);
            if (withLoyalty && card != null && (short?)store.Row["LoyaltySystem"] != null)
                reply["LoyaltyCardInformation"] = JObject.FromObject(LoyaltyCardsApi.CardInformation(card, LoyaltyCardsApi.Open(store, card.COD_CARTAO)));
            return Json(reply);
        }

        static async Task<IResult> Place(HttpContext c, bool payment)
        {
            var order = await Body(c.Request);
            var reply = Place(c, order, payment, (DateTime?)order["Date"] ?? DateTime.Now, out var refusal);
            return refusal ?? Json(reply);
        }

        /// <summary>
        /// Records the order, priced for the date (a reservation's order, for the reservation's),
        /// takes its products' stock, puts it on its table's bill and books its resource lines;
        /// payment asks for a payment with the order's method and total, which stays unpaid. The
        /// reply, or null with the refusal.
        /// </summary>
        internal static JObject Place(HttpContext c, JObject order, bool payment, DateTime date, out IResult refusal)
        {
            var (store, client, refused) = Caller(c, order);
            refusal = refused;
            if (refusal != null)
                return null;
            var priced = Price(store, order, date, out refusal);
            if (refusal != null)
                return null;

            var table = priced.Table;
            if (table != null && table.WinRestProcessID == null)
                table.WinRestProcessID = Math.Max(7000, State.Tables.Max(t => t.WinRestProcessID ?? 0)) + 1;
            foreach (var row in priced.Quantities.Keys.Select(id => State.ProductStore(store.StoreID, id)).Where(r => (decimal?)r["Stock"] != null))
                row["Stock"] = (decimal)row["Stock"] - priced.Quantities[(long)row["ProductID"]];
            var created = new Order
            {
                TransactionID = State.NewTransactionID(),
                TransactionPaymentID = payment ? State.NewTransactionPaymentID() : null,
                ClientID = client?.ClientID ?? (long?)order["ClientID"],
                StoreID = store.StoreID,
                LocalAppId = (string)order["LocalAppId"],
                Date = DateTime.Now,
                OrderDate = date,
                DeliveryType = (int?)order["DeliveryType"] ?? 0,
                StatusID = 1,
                Kiosk = (bool?)order["KioskRegister"] == true,
                TableToken = table?.Token,
                WinRestProcessID = table?.WinRestProcessID,
                LoyaltyCard = priced.Card?.COD_CARTAO,
                LoyaltyToken = (string)order["LoyaltyToken"],
                DeliverySlotTypeId = (int?)order["DeliverySlotTypeId"],
                Discount = priced.Discount + priced.DiscountLoyalty,
                Total = priced.Total - priced.Discount - priced.DiscountLoyalty,
                Lines = priced.History,
            };
            State.Orders.Add(created);
            // The resource lines become the client's booking (one made at the store for no client).
            if (priced.Resources.Count > 0)
            {
                var lastDetail = State.ResourceReservations.SelectMany(r => r.Details).Select(d => d.ResourceReservationDetailID).DefaultIfEmpty(0).Max();
                priced.Resources.ForEach(d => d.ResourceReservationDetailID = ++lastDetail);
                State.ResourceReservations.Add(new ResourceReservation
                {
                    ResourceReservationID = State.ResourceReservations.Select(r => r.ResourceReservationID).DefaultIfEmpty(0).Max() + 1,
                    ClientID = created.ClientID ?? 0,
                    StoreID = store.StoreID,
                    Date = created.Date,
                    Details = priced.Resources,
                });
            }
            var reply = JObject.FromObject(new
            {
                TransactionId = created.TransactionID,
                TransactionPaymentId = created.TransactionPaymentID,
                ExternalAccumulator = table?.Accumulator.ToString(),
                created.LoyaltyToken,
                created.WinRestProcessID,
            });
            if (payment)
                reply.Merge(PaymentsApi.PaymentReply(c, PaymentsApi.Ask(created.TransactionID, store.StoreID, created.ClientID, order, created.Total, created.TransactionPaymentID)));
            return reply;
        }

        /// <summary>The order's store and the signed-in client, whom an order for a client user needs.</summary>
        static (Store, Client, IResult) Caller(HttpContext c, JObject order)
        {
            var client = State.ClientByToken(Bearer(c));
            var store = State.Stores.FirstOrDefault(s => s.StoreID == ((long?)order["StoreId"] ?? 0));
            if (client == null && !string.Equals((string)order["IsClientUser"], "false", StringComparison.OrdinalIgnoreCase))
                return (store, null, Error(StatusCodes.Status401Unauthorized, "An order for a client needs the client's bearer token"));
            return (store, client, store == null ? Error(StatusCodes.Status404NotFound, "No such store") : null);
        }

        /// <summary>A cart's order as the store prices it.</summary>
        class Priced
        {
            /// <summary>The order's product lines, each with its value (unit price with extras, times the units not offered).</summary>
            public List<(JObject Line, decimal Value)> Lines = new List<(JObject, decimal)>();
            /// <summary>The lines as the history keeps them, ingredients as lines of their own.</summary>
            public List<OrderLine> History = new List<OrderLine>();
            /// <summary>The resource lines, priced, as the booking will hold them.</summary>
            public List<ResourceReservationDetail> Resources = new List<ResourceReservationDetail>();
            /// <summary>Units ordered by product.</summary>
            public Dictionary<long, decimal> Quantities = new Dictionary<long, decimal>();
            public List<string> InvalidVouchers = new List<string>();
            public decimal Discount;
            public decimal Percentage;
            public decimal DiscountLoyalty;
            public Card Card;
            public Table Table;

            /// <summary>What the product and resource lines come to.</summary>
            public decimal Total => Lines.Sum(l => l.Value) + Resources.Sum(d => d.Price ?? 0);
        }

        /// <summary>
        /// The rules an order must pass, in order: the store takes orders and is open at the date;
        /// it serves the delivery type (a table order names one of its tables); it sells each
        /// product (not excluded for the delivery type) and has the stock; it offers each resource
        /// for the period, free on those days; a delivery reaches its slot's minimum; the vouchers
        /// rebated are not used and the prizes are in stock. Refusals: 404/400 with ErrorCode 245
        /// closed, 246 delivery type not served, 241 unknown table, 244 product or resource not
        /// available, 247 below the minimum, 248 no products; 500 with 242 for a voucher used or a
        /// prize missing.
        /// </summary>
        static Priced Price(Store store, JObject order, DateTime date, out IResult refusal)
        {
            var priced = new Priced();
            refusal = null;
            if ((bool?)store.Row["Orders"] != true || !Open(store, date))
            {
                refusal = Refuse(245, "A loja está fechada a essa hora");
                return priced;
            }
            var deliveryType = (int?)order["DeliveryType"] ?? 0;
            if ((deliveryType == 2 && (bool?)store.Row["TakeAway"] != true) || (deliveryType == 3 && (bool?)store.Row["Delivery"] != true))
            {
                refusal = Refuse(246, "A loja não serve este tipo de entrega");
                return priced;
            }
            var token = (string)order["AccumulatorToken"];
            if (deliveryType == 4 && (token != null || (bool?)store.Row["RequestWithQRCode"] == true))
            {
                priced.Table = State.Table(store.StoreID, token);
                if (priced.Table == null)
                {
                    refusal = Refuse(241, "O código QR não é de uma mesa da loja");
                    return priced;
                }
            }

            var lines = ((JArray)order["Products"] ?? new JArray()).OfType<JObject>().ToList();
            var resources = ((JArray)order["Resources"] ?? new JArray()).OfType<JObject>().ToList();
            if (lines.Count == 0 && resources.Count == 0)
            {
                refusal = Refuse(248, "O pedido não tem produtos");
                return priced;
            }
            // Units of a product offered free with others of the order (suggestions with a free quantity).
            var free = new Dictionary<long, decimal>();
            foreach (var line in lines)
                foreach (var offer in State.CatalogueRows("Suggestions").Where(s => (long)s["ProductID"] == (long)line["ProductId"] && (int?)s["FreeQuantity"] > 0))
                    free[(long)offer["ProductSuggestionID"]] = free.GetValueOrDefault((long)offer["ProductSuggestionID"]) + (int)offer["FreeQuantity"] * (decimal)line["Quantity"];
            foreach (var line in lines)
            {
                var id = (long)line["ProductId"];
                var quantity = (decimal)line["Quantity"];
                var sold = State.ProductStore(store.StoreID, id);
                var product = State.CatalogueRows("Products").FirstOrDefault(p => (long)p["ProductID"] == id);
                if (sold == null || (bool?)sold["Published"] == false || (bool?)product?["Available"] == false
                    || State.CatalogueRows("DeliveryExclusions").Any(x => (long)x["ProductID"] == id && (int?)x["DeliveryTypeID"] == deliveryType))
                {
                    refusal = Refuse(244, "Produto não disponível: " + Name(id, null));
                    return priced;
                }
                priced.Quantities[id] = priced.Quantities.GetValueOrDefault(id) + quantity;
                var unit = (decimal?)line["PVPvalue"] ?? MenuCost(lines, line) ?? (decimal)sold["Price"];
                foreach (var ingredient in ((JArray)line["Ingredients"] ?? new JArray()).OfType<JObject>())
                {
                    var kind = State.CatalogueRows("Ingredients").FirstOrDefault(i => (long)i["ProductID"] == id && (long)i["ProductIngredientID"] == (long)ingredient["ProductId"]);
                    if ((int?)kind?["Type"] == 1)
                        unit += ((decimal?)State.ProductStore(store.StoreID, (long)ingredient["ProductId"])?["Price"] ?? 0) * (decimal)ingredient["Quantity"];
                    priced.History.Add(new OrderLine { Line = (int)ingredient["ID"], ParentLine = (int)line["ID"], ProductId = (long)ingredient["ProductId"], Quantity = (decimal)ingredient["Quantity"] });
                }
                var offered = Math.Min(quantity, free.GetValueOrDefault(id));
                free[id] = free.GetValueOrDefault(id) - offered;
                priced.Lines.Add((line, unit * (quantity - offered)));
                priced.History.Add(new OrderLine { Line = (int)line["ID"], ParentLine = (int?)line["ParentID"], ProductId = id, Quantity = quantity, Total = unit * (quantity - offered) });
            }
            var empty = priced.Quantities.FirstOrDefault(q => (decimal?)State.ProductStore(store.StoreID, q.Key)["Stock"] < q.Value);
            if (empty.Key != 0)
            {
                refusal = Refuse(244, "Sem stock: " + Name(empty.Key, null));
                return priced;
            }
            // A resource line: a resource of the store offering the period and free for it on
            // those days, at the period's price a day less the line's discount.
            foreach (var line in resources)
            {
                var detail = new ResourceReservationDetail
                {
                    ResourceMatrixID = (long)line["ResourceMatrixID"],
                    ResourcePeriodID = (long)line["ResourcePeriodID"],
                    StartDate = (DateTime)line["StartDate"],
                    EndDate = (DateTime)line["EndDate"],
                };
                var zone = State.ResourceZones.FirstOrDefault(z => z.StoreID == store.StoreID
                    && z.Matrix.Any(m => m.ResourceMatrixID == detail.ResourceMatrixID) && z.Periods.Any(p => p.ResourcePeriodID == detail.ResourcePeriodID));
                if (zone == null || State.ResourceTaken(detail))
                {
                    refusal = Refuse(244, "Recurso não disponível: " + detail.ResourceMatrixID);
                    return priced;
                }
                detail.Price = zone.Price(detail) * (100 - ((decimal?)line["Discount"] ?? 0)) / 100;
                priced.Resources.Add(detail);
            }
            var slot = State.DeliverySlotTypes.FirstOrDefault(s => s.StoreID == store.StoreID && s.DeliverySlotTypeId == (int?)order["DeliverySlotTypeId"]);
            if (deliveryType == 3 && slot != null && priced.Lines.Where(l => (long)l.Line["ProductId"] != slot.DeliveryProductId).Sum(l => l.Value) < slot.MinimumTotal)
            {
                refusal = Refuse(247, string.Format(CultureInfo.InvariantCulture, "O valor mínimo do pedido é {0:0.00} €", slot.MinimumTotal));
                return priced;
            }

            // The loyalty card: the one of the loyalty transaction the order carries, else the one it names.
            priced.Card = State.CardByCode(State.LoyaltyTransactions.FirstOrDefault(t => t.Token == (string)order["LoyaltyToken"] && t.StoreID == store.StoreID)?.CardNumber
                ?? (string)order["LoyaltyCard"]);
            foreach (var voucherId in ((string)order["LoyaltyVouchersToRebate"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var voucher = priced.Card?.Vouchers.FirstOrDefault(v => v.COD_VALE.ToString() == voucherId.Trim());
                if (voucher?.DATA_RESGATE != null)
                {
                    refusal = Error(StatusCodes.Status500InternalServerError, "Vale já utilizado.", 242);
                    return priced;
                }
                if (voucher == null || voucher.DATA_VALIDADE < DateTime.Today)
                    priced.InvalidVouchers.Add(voucherId);
                else if (voucher.COD_TIPOVALE == 2)
                    priced.Percentage += voucher.VALOR;
                else
                    priced.Discount += voucher.VALOR;
            }
            foreach (var prizeId in ((string)order["LoyaltyPrizesToRebate"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var prize = State.Prizes.FirstOrDefault(p => p.CodPremio.ToString() == prizeId.Trim());
                if (priced.Card == null || prize == null || prize.Stock <= 0)
                {
                    refusal = Error(StatusCodes.Status500InternalServerError, "Produtos em falta", 242);
                    return priced;
                }
                priced.Discount += prize.Pontos * State.PointValue;
            }
            var total = priced.Total;
            priced.Discount = Math.Min(total, priced.Discount + Math.Round(total * priced.Percentage / 100, 2));
            if (priced.Card != null && (decimal?)order["LoyaltyValueToRebate"] > 0)
                priced.DiscountLoyalty = Math.Min((decimal)order["LoyaltyValueToRebate"], Math.Min(State.MoneyBalance(priced.Card), total - priced.Discount));
            return priced;
        }

        /// <summary>A menu choice's cost: its extra cost in the menu of its line's parent (null for a line outside a menu).</summary>
        static decimal? MenuCost(List<JObject> lines, JObject line)
        {
            var parent = lines.FirstOrDefault(l => (int?)l["ID"] == (int?)line["ParentID"] && line["ParentID"] != null);
            var menu = parent == null ? null : State.CatalogueRows("Menus").FirstOrDefault(m => (long)m["ProductID"] == (long)parent["ProductId"]);
            var choice = menu == null ? null : State.CatalogueRows("MenuProducts").FirstOrDefault(p => (long)p["ProductMenuID"] == (long)menu["ProductMenuID"] && (long)p["ProductID"] == (long)line["ProductId"]);
            if (choice == null)
                return null;
            return menu["ExternalId"] != null ? (decimal)choice["ExtraCost"] : (decimal?)null;
        }

        /// <summary>True when one of the store's business hours (one that began the day before included) covers the date.</summary>
        internal static bool Open(Store store, DateTime date)
        {
            return store.BusinessHours.Any(h => new[] { date.Date, date.Date.AddDays(-1) }.Any(day =>
            {
                var start = day + TimeSpan.Parse(h.TimeOpen, CultureInfo.InvariantCulture);
                return (int)day.DayOfWeek == h.DayOfWeek && start <= date && date <= start.AddMinutes(h.WorkingTime);
            }));
        }

        static IResult Refuse(int code, string message)
        {
            return Error(StatusCodes.Status400BadRequest, message, code);
        }

        static long? StoreID(HttpContext c)
        {
            return long.TryParse(Query(c, "storeID"), out var id) ? id : null;
        }

        static IResult AtTable(Table table, Func<Table, IResult> answer)
        {
            return table == null ? Error(StatusCodes.Status404NotFound, "No such table") : answer(table);
        }

        /// <summary>The product's name in the language (the first language when none is given).</summary>
        static string Name(long productId, int? languageId)
        {
            var language = State.Language(languageId);
            return (string)State.CatalogueRows("ProductTranslations").FirstOrDefault(t => (long)t["ProductID"] == productId && CatalogueApi.InLanguage(t, language))?["Name"];
        }

        static object TransactionReply(Order o)
        {
            return new
            {
                TransactionId = o.TransactionID,
                TransactionPaymentId = o.TransactionPaymentID,
                o.StoreID,
                Transaction_Date = o.Date,
                o.StatusID,
                o.Total,
                o.Paid,
                Products = o.Lines.Select(l => new { l.Line, l.ParentLine, l.ProductId, l.Quantity, l.Total }),
            };
        }

        /// <summary>The table's accumulator and the lines of its open bill (ingredients left out).</summary>
        static object AccumulatorReply(HttpContext c, Table table)
        {
            var orders = State.OnTable(table).ToList();
            return new
            {
                table.Accumulator,
                table.StoreID,
                table.WinRestProcessID,
                Lines = orders.SelectMany(o => o.Lines.Where(l => l.ParentLine == null || o.Lines.Any(p => p.Line == l.ParentLine && State.CatalogueRows("Menus").Any(m => (long)m["ProductID"] == p.ProductId))))
                    .Select(l => new { RequestLine = new { Quantity = (int)l.Quantity, parentId = l.ParentLine }, ProductID = l.ProductId, ProductName = Name(l.ProductId, LanguageID(c)) }),
                Total = orders.Sum(o => o.Total),
            };
        }
    }
}
