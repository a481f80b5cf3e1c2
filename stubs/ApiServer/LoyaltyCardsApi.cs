// Stands in for the restaurant platform's loyalty routes (api/loyalty/…): the clients' saved loyalty
// cards, a card's balance and a loyalty transaction for an order in a store, and the card checks of
// the stores' card system (communication channels, identity codes, PIN, leave to spend the card's
// value), at the paths the client library's Manager and Cart use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class LoyaltyCardsApi
    {
        const int PinTries = 3;

        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var loyalty = app.MapGroup("api/loyalty");
            var client = SignedIn(app.MapGroup("api/loyalty"));

            client.MapGet("GetLoyaltyCards", (HttpContext c) => Json(State.SavedLoyaltyCards
                .Where(x => x.ClientID == ClientOf(c).ClientID)
                .Select(x => new { x.ID, x.LoyaltyCardImage, x.CardNumber })));
            client.MapGet("DeleteLoyaltyCard", (HttpContext c) =>
            {
                var saved = State.SavedLoyaltyCards.FirstOrDefault(x => x.ClientID == ClientOf(c).ClientID && x.ID.ToString() == Query(c, "ID"));
                if (saved == null)
                    return Error(StatusCodes.Status404NotFound, "The client has no such loyalty card");
                State.SavedLoyaltyCards.Remove(saved);
                return Json(true);
            });

            // The card's balance for an order in the store, with the token of a new loyalty
            // transaction; save keeps the card among the signed-in client's cards. The body (the
            // cart) must be JSON but is not needed for the balance.
            loyalty.MapPost("GetLoyaltyCard", async Task<IResult> (HttpContext c) =>
            {
                await Body(c.Request);
                var store = LoyaltyStore(c, "storeID");
                var card = State.CardByCode(Query(c, "cardNumber"));
                if (store == null || card == null)
                    return Error(StatusCodes.Status404NotFound, store == null ? "No store with a loyalty system" : "No such card");
                if (string.Equals(Query(c, "save"), "true", StringComparison.OrdinalIgnoreCase))
                {
                    var owner = State.ClientByToken(Bearer(c));
                    if (owner == null)
                        return Error(StatusCodes.Status401Unauthorized, "Saving a card needs a signed-in client");
                    if (!State.SavedLoyaltyCards.Any(x => x.ClientID == owner.ClientID && x.CardNumber == card.COD_CARTAO))
                        State.SavedLoyaltyCards.Add(new SavedLoyaltyCard
                        {
                            ID = State.SavedLoyaltyCards.Select(x => x.ID).DefaultIfEmpty(0).Max() + 1,
                            ClientID = owner.ClientID,
                            CardNumber = card.COD_CARTAO,
                        });
                }
                return Json(CardInformation(card, Open(store, card.COD_CARTAO)));
            });
            // A loyalty transaction with no card yet, for the store's promotions.
            loyalty.MapGet("CreateLoyaltyToken", (HttpContext c) =>
            {
                var store = LoyaltyStore(c, "storeID");
                return store == null ? Error(StatusCodes.Status404NotFound, "No store with a loyalty system") : Json(Open(store, null).Token);
            });
            loyalty.MapPost("AbortTransaction", (HttpContext c) =>
            {
                var transaction = State.LoyaltyTransactions.FirstOrDefault(t => t.Token == Query(c, "token") && t.StoreID.ToString() == Query(c, "storeID"));
                if (transaction == null)
                    return Error(StatusCodes.Status404NotFound, "No such loyalty transaction in this store");
                transaction.Status = "Aborted";
                transaction.LocalAppId = Query(c, "transactionLocalAppId") ?? transaction.LocalAppId;
                return Json(true);
            });

            // The card holder's e-mail and phone, as zipped JSON (the library's Utils.Zip layout).
            loyalty.MapGet("ZalrenoGetCommunicationChannels", (HttpContext c) =>
            {
                var card = State.CardByCode(Query(c, "cardNumber"));
                return card == null ? Error(StatusCodes.Status404NotFound, "No such card")
                    : Json(Zip(JsonConvert.SerializeObject(new { email = card.EMAIL, cellphone = card.TELEFONE })));
            });
            // The code goes to the channel asked for; ValidateIdentityCode takes it once.
            loyalty.MapGet("ZalrenoSendIdentityCode", (HttpContext c) =>
            {
                var card = State.CardByCode(Query(c, "cardNumber"));
                if (card == null)
                    return Error(StatusCodes.Status404NotFound, "No such card");
                var to = Query(c, "chanell") switch { "email" => card.EMAIL, "cellphone" => card.TELEFONE, _ => null };
                if (string.IsNullOrEmpty(to))
                    return Error(StatusCodes.Status400BadRequest, "The card has no such channel");
                State.ValidationCodes["identity:" + card.COD_CARTAO] = State.NewCode(6);
                return Json(true);
            });
            loyalty.MapGet("ValidateIdentityCode", (HttpContext c) =>
            {
                var number = Query(c, "cardNumber");
                if (LoyaltyStore(c, "storeId") == null)
                    return Error(StatusCodes.Status404NotFound, "No store with a loyalty system");
                if (!State.ValidationCodes.TryGetValue("identity:" + number, out var code) || code != Query(c, "code"))
                    return Error(StatusCodes.Status400BadRequest, "Wrong identity code");
                State.ValidationCodes.Remove("identity:" + number);
                return Json(true);
            });
            // Leave to spend part of the card's balance, asked from the holder's own phone.
            loyalty.MapGet("ZalrenoObtainCardValueUseAuthorization", (HttpContext c) =>
            {
                var store = LoyaltyStore(c, "storeId");
                var card = State.CardByCode(Query(c, "cardNumber"));
                if (store == null || card == null)
                    return Error(StatusCodes.Status404NotFound, store == null ? "No store with a loyalty system" : "No such card");
                if (card.TELEFONE != Query(c, "cellphone"))
                    return Error(StatusCodes.Status403Forbidden, "The phone is not the card holder's");
                if (!decimal.TryParse(Query(c, "card_value_to_use"), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || value <= 0)
                    return Error(StatusCodes.Status400BadRequest, "card_value_to_use must be a positive amount");
                if (value > State.MoneyBalance(card))
                    return Error(StatusCodes.Status409Conflict, "The card's balance is less than the amount");
                var authorization = new CardValueAuthorization
                {
                    AuthorizationID = State.CardValueAuthorizations.Count + 1,
                    CardNumber = card.COD_CARTAO,
                    StoreID = store.StoreID,
                    Value = value,
                    Date = DateTime.Now,
                };
                State.CardValueAuthorizations.Add(authorization);
                return Json(authorization);
            });
            // param names the loyalty transaction (the card's ExtraInfo); PinTries wrong PINs in a row block the card.
            loyalty.MapPost("ZalrenoValidatePin", async Task<IResult> (HttpContext c) =>
            {
                var param = (string)(await Body(c.Request))["param"];
                var transaction = State.LoyaltyTransactions.FirstOrDefault(t => t.Token == param && t.StoreID.ToString() == Query(c, "storeId") && t.CardNumber != null);
                if (transaction == null || !State.CardPins.TryGetValue(transaction.CardNumber, out var pin))
                    return Error(StatusCodes.Status404NotFound, "No card transaction with a PIN");
                var failures = State.PinFailures.GetValueOrDefault(transaction.CardNumber);
                var right = failures < PinTries && pin == Query(c, "card_pin_inserted");
                State.PinFailures[transaction.CardNumber] = right ? 0 : Math.Min(failures + 1, PinTries);
                transaction.PinValidated = right;
                return Json(new { Response = right, Blocked = State.PinFailures[transaction.CardNumber] >= PinTries });
            });
        }

        /// <summary>
        /// The card's balance, its vouchers and the prizes in stock its points reach, with the token
        /// of the loyalty transaction.
        /// </summary>
        internal static object CardInformation(Card card, StoreLoyaltyTransaction transaction)
        {
            return new
            {
                CardNumber = card.COD_CARTAO,
                MoneyBalance = State.MoneyBalance(card),
                PointsBalance = (int)card.Points,
                Vouchers = card.Vouchers.Where(v => v.DATA_RESGATE == null && v.DATA_VALIDADE >= DateTime.Today).Select(v => new
                {
                    ID = v.COD_VALE.ToString(),
                    Value = v.VALOR,
                    Description = v.DESCRICAO,
                    ValidFrom = v.DATA.ToString("yyyy-MM-dd"),
                    ValidTo = v.DATA_VALIDADE.ToString("yyyy-MM-dd"),
                    Type = v.COD_TIPOVALE,
                }),
                Prizes = State.Prizes.Where(p => p.Pontos <= card.Points && p.Stock > 0 && (p.Date_Start ?? DateTime.MinValue) <= DateTime.Now)
                    .Select(p => new { Id = p.CodPremio, Name = p.Nome, DiscountValue = p.Pontos * State.PointValue }),
                transaction.Token,
                // The PIN check (ZalrenoValidatePin) names the transaction by it.
                ExtraInfo = transaction.Token,
                TaxNumber = card.NUMCONTR,
                FiscalName = card.NOME,
                // 2: the card has a PIN; 1: its holder's phone authorizes.
                AuthorizationType = State.CardPins.ContainsKey(card.COD_CARTAO) ? 2 : 1,
            };
        }

        /// <summary>The store named by the query key, when it has a loyalty system.</summary>
        static Store LoyaltyStore(HttpContext context, string name)
        {
            return State.Stores.FirstOrDefault(s => s.StoreID.ToString() == Query(context, name) && (short?)s.Row["LoyaltySystem"] != null);
        }

        internal static StoreLoyaltyTransaction Open(Store store, string cardNumber)
        {
            var transaction = new StoreLoyaltyTransaction { Token = State.NewToken(), StoreID = store.StoreID, CardNumber = cardNumber, Status = "Open", Date = DateTime.Now };
            State.LoyaltyTransactions.Add(transaction);
            return transaction;
        }

        /// <summary>Base64 of the text's length (4 bytes) followed by its GZip bytes.</summary>
        static string Zip(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionMode.Compress, true))
                gzip.Write(bytes, 0, bytes.Length);
            return Convert.ToBase64String(BitConverter.GetBytes(bytes.Length).Concat(zipped.ToArray()).ToArray());
        }
    }
}
