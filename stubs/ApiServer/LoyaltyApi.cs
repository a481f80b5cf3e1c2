// Stands in for the loyalty API server: cards and accounts, validation codes, vouchers,
// transactions, card figures and its CMS, at the paths and with the headers the client library's
// Loyalty class uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;

namespace ApiServer
{
    static class LoyaltyApi
    {
        // Loyalty field names of LoyaltyClient (request bodies) and the card fields they set.
        static readonly (string From, string To)[] ProfileFields =
        {
            ("Nome", "NOME"), ("Email", "EMAIL"), ("Telemovel", "TELEFONE"),
            ("Contribuinte", "NUMCONTR"), ("Dn", "DATA_NASCIMENTO"), ("Sexo", "SEXO"), ("CP", "COD_POSTAL"),
            ("Localidade", "LOCALIDADE"), ("Rua", "RUA"), ("Facebook", "Facebook"), ("Instagram", "Instagram"), ("Twitter", "Twitter"),
        };

        static State State => ApiHost.State;

        static Card CardOf(HttpContext context) => (Card)context.Items[nameof(Card)];

        public static void Map(WebApplication app)
        {
            // Every loyalty call names the app (TokenApp) and the unit (StoreExternalId) it comes from.
            var loyalty = app.MapGroup("").AddEndpointFilter(async (filter, next) =>
            {
                var headers = filter.HttpContext.Request.Headers;
                if (!State.Apps.Any(a => a.TokenApp == headers["TokenApp"].ToString() && a.StoreExternalId.ToString() == headers["StoreExternalId"].ToString()))
                    return Error(StatusCodes.Status401Unauthorized, "Unknown TokenApp or StoreExternalId");
                return await next(filter);
            });
            // The calls about one card carry that card's AccessToken.
            var card = loyalty.MapGroup("").AddEndpointFilter(async (filter, next) =>
            {
                var found = State.CardByToken(filter.HttpContext.Request.Headers["AccessToken"].ToString());
                if (found == null)
                    return Error(StatusCodes.Status401Unauthorized, "Unknown or missing AccessToken");
                filter.HttpContext.Items[nameof(Card)] = found;
                return await next(filter);
            });

            loyalty.MapGet("Card/Login", (HttpContext c) =>
            {
                // The card page takes the number the card tab shows: the card's last nine digits.
                var number = Query(c, "card");
                var found = State.CardByCodeOrPhone(number) ?? State.Cards.FirstOrDefault(x => number?.Length == 9 && x.COD_CARTAO.EndsWith(number));
                if (found?.Password == null || found.Password != Query(c, "password"))
                    return Error(StatusCodes.Status401Unauthorized, "Wrong card or password");
                return Json(new { found.AccessToken, CodCard = found.COD_CARTAO });
            });
            loyalty.MapGet("Card/GetCardAndToken", (HttpContext c) =>
            {
                var found = State.CardByCodeOrPhone(Query(c, "codCard"));
                return found == null ? Error(StatusCodes.Status404NotFound, "No card found") : Json(new { found.AccessToken, CodCard = found.COD_CARTAO });
            });
            loyalty.MapGet("Card/GetCardForEmail", (HttpContext c) => CardNumber(State.CardByEmail(Query(c, "Email"))));
            loyalty.MapGet("Card/GetCardForPhone", (HttpContext c) => CardNumber(State.CardByPhone(Query(c, "Phone"), Query(c, "CountryCode"))));

            loyalty.MapGet("AccountWithPhone/SecurityValidationCode", (HttpContext c) =>
            {
                var phone = Query(c, "telemovel");
                if (string.IsNullOrWhiteSpace(phone))
                    return Error(StatusCodes.Status400BadRequest, "telemovel is required");
                return ValidationCode(State.CardByPhone(phone, Query(c, "countrycode")) != null, State.PhoneKey(phone), Query(c, "pinSize"));
            });
            loyalty.MapGet("Account/SecurityValidationCode", (HttpContext c) =>
            {
                var email = Query(c, "email");
                if (string.IsNullOrWhiteSpace(email))
                    return Error(StatusCodes.Status400BadRequest, "email is required");
                return ValidationCode(State.CardByEmail(email) != null, State.EmailKey(email), null);
            });

            loyalty.MapPost("AccountWithPhone/Register", async Task<IResult> (HttpContext c) => Register(await Body(c.Request), null, null));
            loyalty.MapPost("Account/Register", async Task<IResult> (HttpContext c) => Register(await Body(c.Request), Query(c, "lowerLimitCard"), Query(c, "higherLimitCard")));

            loyalty.MapGet("Account/ResetPasswordCardSMS", (HttpContext c) => ResetBySms(c));
            loyalty.MapGet("Account/ResetPasswordSMS", (HttpContext c) => ResetBySms(c));
            loyalty.MapGet("Account/ResetPassword", (HttpContext c) =>
            {
                var found = State.CardByEmail(Query(c, "email"));
                if (found == null)
                    return Error(StatusCodes.Status404NotFound, "No card has this e-mail");
                State.ResetRequests.Add(new ResetRequest { Channel = "Email", COD_CARTAO = found.COD_CARTAO, Email = found.EMAIL, Date = DateTime.Now });
                return Json(true);
            });

            loyalty.MapGet("Cms", (HttpContext c) =>
            {
                var locale = Query(c, "idioma");
                var items = State.Cms.Select(item =>
                {
                    var text = item.Texts.FirstOrDefault(t => string.Equals(t.Key, locale, StringComparison.OrdinalIgnoreCase)).Value ?? item.Texts.Values.FirstOrDefault();
                    return new { item.Id, item.ParentId, text?.Title, text?.Summary, text?.Content, item.Image };
                });
                return Json(new { Items = items });
            });

            card.MapGet("Account/GetCardInfo", (HttpContext c) => Json(CardOf(c).Info()));
            card.MapPut("Account/UserInfo", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                var conflict = Conflict(body, CardOf(c));
                if (conflict != null)
                    return conflict;
                SetProfile(CardOf(c), body);
                return CardReply(CardOf(c));
            });
            card.MapPost("Account/SetPassword", (HttpContext c) =>
            {
                var password = Query(c, "password");
                if (string.IsNullOrEmpty(password))
                    return Error(StatusCodes.Status400BadRequest, "password is required");
                CardOf(c).Password = password;
                return Json(true);
            });
            card.MapPut("Account/ChangePassword", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                // Error code 1 is the library's ChangePasswordResult.WrongOld.
                if ((string)body["currentPassword"] != CardOf(c).Password)
                    return Error(StatusCodes.Status400BadRequest, "The current password is wrong", 1);
                if (string.IsNullOrEmpty((string)body["newPassword"]))
                    return Error(StatusCodes.Status400BadRequest, "newPassword is required");
                if ((string)body["newPassword"] == CardOf(c).Password)
                    return Error(StatusCodes.Status400BadRequest, "The new password is the current one");
                CardOf(c).Password = (string)body["newPassword"];
                return Json(true);
            });
            // Free when no card has this number.
            loyalty.MapGet("Card/CardAvailable", (HttpContext c) =>
            {
                var number = Query(c, "card");
                if (string.IsNullOrWhiteSpace(number))
                    return Error(StatusCodes.Status400BadRequest, "card is required");
                return State.CardByCode(number) != null ? Error(StatusCodes.Status409Conflict, "The card number is taken") : Json(true);
            });
            // The card takes a free number; the platform clients linked to it follow.
            card.MapPost("Card/ChangeCardNumber", (HttpContext c) =>
            {
                var number = Query(c, "newCardNumber");
                if (string.IsNullOrWhiteSpace(number))
                    return Error(StatusCodes.Status400BadRequest, "newCardNumber is required");
                if (State.CardByCode(number) != null)
                    return Error(StatusCodes.Status409Conflict, "The card number is taken");
                foreach (var linked in State.Clients.Where(x => x.ExternalCardID == CardOf(c).COD_CARTAO))
                    linked.ExternalCardID = number;
                CardOf(c).COD_CARTAO = number;
                return Json(number);
            });
            card.MapPost("Card/ForgetCard", (HttpContext c) =>
            {
                State.Cards.Remove(CardOf(c));
                return Json(true);
            });

            card.MapGet("GetConvertedPoints", (HttpContext c) => Json(Math.Round(CardOf(c).Points * State.PointValue, 2)));
            // What the card saved: the purchases' value less what was paid for them.
            card.MapGet("card/CardStatisticDiscounts", (HttpContext c) => Json(new { Discount = CardOf(c).Transactions.Sum(t => t.Valor_compra - t.Valor_pago) }));

            // The transactions of the TopDays most recent days that have any.
            card.MapGet("Transactions/CardTransactionsTopDays", (HttpContext c) =>
            {
                var transactions = CardOf(c).Transactions;
                var days = transactions.Select(t => t.DATAHORA.Date).Distinct().OrderByDescending(d => d).Take(Number(c, "TopDays", 10)).ToList();
                return Json(new { Transactions = transactions.Where(t => days.Contains(t.DATAHORA.Date)).OrderByDescending(t => t.DATAHORA) });
            });
            // Newest first, perPage at a time; transactionID asks for the page after that transaction.
            card.MapGet("Transactions/CardTransactions", (HttpContext c) =>
            {
                IEnumerable<CardTransaction> items = CardOf(c).Transactions.OrderByDescending(t => t.DATAHORA).ThenByDescending(t => t.ID);
                if (DateTime.TryParseExact(Query(c, "startDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start))
                    items = items.Where(t => t.DATAHORA >= start);
                if (decimal.TryParse(Query(c, "transactionID"), NumberStyles.Number, CultureInfo.InvariantCulture, out var after))
                    items = items.SkipWhile(t => t.ID != after).Skip(1);
                var list = items.ToList();
                return Json(new { Items = list.Take(Number(c, "perPage", 10)), TotalItems = list.Count });
            });

            card.MapGet("Vouchers/VoucherClientList", (HttpContext c) =>
                Json(CardOf(c).Vouchers.Where(v => v.DATA_RESGATE == null && v.DATA_VALIDADE >= DateTime.Today).OrderBy(v => v.DATA_VALIDADE)));
            card.MapGet("Vouchers/VoucherClientListRedeemed", (HttpContext c) =>
                Json(CardOf(c).Vouchers.Where(v => v.DATA_RESGATE != null).OrderByDescending(v => v.DATA_RESGATE).Take(Number(c, "Top", 10))));
            card.MapPost("Vouchers/CreateForExternalVoucher", (HttpContext c) =>
            {
                var text = Query(c, "externalVoucherCode")?.Trim();
                var code = State.ExternalVoucherCodes.FirstOrDefault(x => string.Equals(x.Code, text, StringComparison.OrdinalIgnoreCase));
                // Error codes 1, 2 and 3 are the library's ActiveVoucherResult values.
                if (code == null)
                    return Error(StatusCodes.Status404NotFound, "Invalid voucher number", 1);
                if (CardOf(c).Vouchers.Any(v => v.CODIGO_EXTERNO == code.Code))
                    return Error(StatusCodes.Status409Conflict, "This code was already used on this card", 2);
                if (code.Uses >= code.MaxUses)
                    return Error(StatusCodes.Status409Conflict, "This code has no vouchers left", 3);
                code.Uses++;
                var voucher = new CardVoucher
                {
                    COD_VALE = State.Cards.SelectMany(x => x.Vouchers).Select(v => v.COD_VALE).DefaultIfEmpty(0).Max() + 1,
                    COD_TIPOVALE = code.COD_TIPOVALE,
                    VALOR = code.VALOR,
                    DESCRICAO = code.DESCRICAO,
                    DATA = DateTime.Now,
                    DATA_VALIDADE = DateTime.Today.AddDays(code.ValidDays),
                    // Created inactive unless the call says inactivo=false.
                    ATIVO = string.Equals(Query(c, "inactivo"), "false", StringComparison.OrdinalIgnoreCase),
                    CODIGO_EXTERNO = code.Code,
                };
                CardOf(c).Vouchers.Add(voucher);
                return Json(voucher);
            });
        }

        static int Number(HttpContext context, string name, int byDefault)
        {
            return int.TryParse(Query(context, name), out var value) && value > 0 ? value : byDefault;
        }

        static IResult CardNumber(Card card)
        {
            return card == null ? Error(StatusCodes.Status404NotFound, "No card found") : Json(card.COD_CARTAO);
        }

        /// <summary>The reply to a registration or a profile update: the card's rows by table.</summary>
        static IResult CardReply(Card card)
        {
            return Json(new[] { new { Key = "LKA_CLIENTES", Value = card.Info() } });
        }

        /// <summary>
        /// "0" when the phone or e-mail already has a card; otherwise a new code of pinSize digits
        /// (4 unless asked), the one the SMS or e-mail would carry, kept for the registration.
        /// </summary>
        internal static IResult ValidationCode(bool registered, string key, string pinSize)
        {
            if (registered)
                return Json("0");
            var size = int.TryParse(pinSize, out var n) && n > 0 && n < 10 ? n : 4;
            var code = Random.Shared.Next(1, 10) + string.Concat(Enumerable.Range(1, size - 1).Select(_ => Random.Shared.Next(10)));
            State.ValidationCodes[key] = code;
            return Json(code);
        }

        static IResult Register(JObject body, string lowerLimit, string higherLimit)
        {
            var phone = (string)body["Telemovel"];
            var email = (string)body["Email"];
            if (string.IsNullOrWhiteSpace(phone) || string.IsNullOrEmpty((string)body["Password"]))
                return Error(StatusCodes.Status400BadRequest, "Telemovel and Password are required");
            var conflict = Conflict(body, null);
            if (conflict != null)
                return conflict;
            // The phone or the e-mail was sent a validation code first.
            var sent = new[] { State.PhoneKey(phone), string.IsNullOrWhiteSpace(email) ? null : State.EmailKey(email) }
                .Where(key => key != null && State.ValidationCodes.ContainsKey(key)).ToList();
            if (sent.Count == 0)
                return Error(StatusCodes.Status400BadRequest, "No validation code was sent to this phone or e-mail");
            var number = NewCardNumber(lowerLimit, higherLimit);
            if (number == null)
                return Error(StatusCodes.Status409Conflict, "No card number is free between the limits");

            var card = new Card { COD_CARTAO = number, AccessToken = State.NewToken(), Password = (string)body["Password"] };
            SetProfile(card, body);
            State.Cards.Add(card);
            sent.ForEach(key => State.ValidationCodes.Remove(key));
            return CardReply(card);
        }

        /// <summary>The first free number between the limits when both are given, else the next in sequence.</summary>
        static string NewCardNumber(string lowerLimit, string higherLimit)
        {
            if (long.TryParse(lowerLimit, out var from) && long.TryParse(higherLimit, out var to))
            {
                for (var n = from; n <= to; n++)
                    if (State.CardByCode(n.ToString()) == null)
                        return n.ToString();
                return null;
            }
            while (State.CardByCode(State.NextCardNumber.ToString()) != null)
                State.NextCardNumber++;
            return (State.NextCardNumber++).ToString();
        }

        /// <summary>A phone or e-mail in the body that another card already has.</summary>
        static IResult Conflict(JObject body, Card card)
        {
            if (State.CardByPhone((string)body["Telemovel"], (string)body["INDICATIVO_PAIS"], card) != null)
                return Error(StatusCodes.Status409Conflict, "Another card has this phone number");
            if (State.CardByEmail((string)body["Email"], card) != null)
                return Error(StatusCodes.Status409Conflict, "Another card has this e-mail");
            return null;
        }

        /// <summary>
        /// Copies the holder's fields of a LoyaltyClient body onto the card; the consents only when
        /// the body says to apply them (APLICAR_RGPD).
        /// </summary>
        static void SetProfile(Card card, JObject body)
        {
            var fields = ProfileFields.AsEnumerable();
            if ((bool?)body["APLICAR_RGPD"] == true)
                fields = fields.Concat(typeof(Card).GetProperties().Where(p => p.Name.StartsWith("ACEITA_")).Select(p => (p.Name, p.Name)));
            foreach (var (from, to) in fields)
            {
                if (!body.TryGetValue(from, out var value))
                    continue;
                var property = typeof(Card).GetProperty(to);
                property.SetValue(card, value.Type == JTokenType.Null ? null : value.ToObject(property.PropertyType));
            }
            // The card info calls do not return the country code, so an update without one keeps it.
            var countryCode = State.CountryCode((string)body["INDICATIVO_PAIS"]);
            if (countryCode != null)
                card.INDICATIVO_PAIS = countryCode;
            // No birth date comes as DateTime.MinValue, no tax number is kept as "0".
            if (card.DATA_NASCIMENTO == DateTime.MinValue)
                card.DATA_NASCIMENTO = null;
            if (string.IsNullOrWhiteSpace(card.NUMCONTR))
                card.NUMCONTR = "0";
        }

        static IResult ResetBySms(HttpContext context)
        {
            var found = State.CardByPhone(Query(context, "phone"), Query(context, "CountryCode"));
            if (found == null)
                return Error(StatusCodes.Status404NotFound, "No card has this phone number");
            State.ResetRequests.Add(new ResetRequest
            {
                Channel = "SMS",
                COD_CARTAO = found.COD_CARTAO,
                Phone = found.TELEFONE,
                CountryCode = found.INDICATIVO_PAIS,
                Date = DateTime.Now,
            });
            return Json(true);
        }
    }
}
