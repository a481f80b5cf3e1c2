// Stands in for the loyalty API server: cards and accounts, validation codes, vouchers,
// transactions, card figures, prizes, challenges, stores, brands, surveys and its CMS, at the paths
// and with the headers the client library's Loyalty class uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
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
                return Json(new { Transactions = Listed(transactions.Where(t => days.Contains(t.DATAHORA.Date)).OrderByDescending(t => t.DATAHORA), false) });
            });
            // Newest first, perPage at a time; transactionID asks for the page after that transaction;
            // ItemsDetails=true gives each with its item lines.
            card.MapGet("Transactions/CardTransactions", (HttpContext c) =>
            {
                IEnumerable<CardTransaction> items = CardOf(c).Transactions.OrderByDescending(t => t.DATAHORA).ThenByDescending(t => t.ID);
                if (DateTime.TryParseExact(Query(c, "startDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start))
                    items = items.Where(t => t.DATAHORA >= start);
                if (decimal.TryParse(Query(c, "transactionID"), NumberStyles.Number, CultureInfo.InvariantCulture, out var after))
                    items = items.SkipWhile(t => t.ID != after).Skip(1);
                var list = items.ToList();
                return Json(new { Items = Listed(list.Take(Number(c, "perPage", 10)), string.Equals(Query(c, "ItemsDetails"), "true", StringComparison.OrdinalIgnoreCase)), TotalItems = list.Count });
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

            MapExtras(loyalty, card);
        }

        /// <summary>
        /// The calls the app does not make: account e-mail and password by code, points, ranking,
        /// challenges, receipt QR codes, promotion vouchers and voucher activation, prizes, the
        /// loyalty side's stores and brands, external cards, MB Way and surveys.
        /// </summary>
        static void MapExtras(RouteGroupBuilder loyalty, RouteGroupBuilder card)
        {
            card.MapGet("Account/ChangeAccountEmail", (HttpContext c) =>
            {
                var email = Query(c, "NewEmail")?.Trim();
                if (string.IsNullOrEmpty(email))
                    return Error(StatusCodes.Status400BadRequest, "NewEmail is required");
                if (State.CardByEmail(email, CardOf(c)) != null)
                    return Error(StatusCodes.Status409Conflict, "Another card has this e-mail");
                CardOf(c).EMAIL = email;
                return Json(true);
            });
            // The e-mail with the link that ties the e-mail account to its card carries this token.
            loyalty.MapPost("Account/SendLinkEmailAccountToken", async Task<IResult> (HttpContext c) =>
            {
                var email = (string)(await Body(c.Request))["email"];
                if (State.CardByEmail(email) == null)
                    return Error(StatusCodes.Status404NotFound, "No card has this e-mail");
                State.ValidationCodes["link:" + email.Trim().ToLowerInvariant()] = State.NewToken();
                return Json(true);
            });
            // The code is the one the password reset SMS carried.
            loyalty.MapPut("Account/ChangePasswordWithCode", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                var found = State.CardByCode((string)body["codCard"]);
                if (found == null)
                    return Error(StatusCodes.Status404NotFound, "No card found");
                if (!State.ValidationCodes.TryGetValue("reset:" + found.COD_CARTAO, out var code) || code != (string)body["currentPassword"])
                    return Error(StatusCodes.Status400BadRequest, "Wrong or expired code");
                if (string.IsNullOrEmpty((string)body["newPassword"]))
                    return Error(StatusCodes.Status400BadRequest, "newPassword is required");
                found.Password = (string)body["newPassword"];
                State.ValidationCodes.Remove("reset:" + found.COD_CARTAO);
                return Json(true);
            });

            card.MapGet("GetPoints", (HttpContext c) => Json((int)CardOf(c).Points));
            card.MapGet("card/CardStatistic", (HttpContext c) => Json(new { Discount = CardOf(c).Transactions.Sum(t => t.Valor_compra - t.Valor_pago) }));
            card.MapGet("Ranking/Position", (HttpContext c) => Json(new
            {
                Position = State.Cards.Count(x => x.Points > CardOf(c).Points) + 1,
                CardOf(c).Points,
                Total = State.Cards.Count,
            }));
            card.MapGet("Challenges/ChallengesV2", (HttpContext c) => Json(State.Challenges.Select(x => Challenge(x, CardOf(c)))));
            card.MapPost("Challenges/GetChallengeByTrophieId", async Task<IResult> (HttpContext c) =>
            {
                var trophies = JArray.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).Select(t => (long)t).ToList();
                return Json(State.Challenges.Where(x => trophies.Contains(x.TrophyId)).Select(x => Challenge(x, CardOf(c))));
            });
            // StatusCode 0: the receipt's purchase and points are on the card; 1: unknown code; 2: registered before.
            card.MapPost("Transactions", (HttpContext c) =>
            {
                var receipt = State.TransactionQRCodes.FirstOrDefault(r => r.Id == Query(c, "id"));
                if (receipt == null || receipt.RegisteredBy != null)
                    return Json(new { StatusCode = receipt == null ? 1 : 2 });
                var found = CardOf(c);
                found.Transactions.Add(new CardTransaction
                {
                    ID = State.Cards.SelectMany(x => x.Transactions).Select(t => t.ID).DefaultIfEmpty(0).Max() + 1,
                    DATAHORA = receipt.DATAHORA,
                    LOJA = receipt.LOJA,
                    Valor_compra = receipt.Valor_compra,
                    Valor_pago = receipt.Valor_pago,
                });
                found.Points += receipt.Points;
                receipt.RegisteredBy = found.COD_CARTAO;
                return Json(new { StatusCode = 0 });
            });

            // The offers still valid that the card has not activated.
            card.MapGet("Vouchers/PromotionVoucherClientList", (HttpContext c) => Json(State.PromotionVouchers
                .Where(p => p.DATA_VALIDADE >= DateTime.Today && !p.ActivatedBy.Contains(CardOf(c).COD_CARTAO))
                .Select(p => new { p.COD_VALE, p.COD_TIPOVALE, p.VALOR, p.DESCRICAO, p.DATA, p.DATA_VALIDADE })));
            card.MapPost("Vouchers/ActivePromotionVoucher", (HttpContext c) =>
            {
                var offer = State.PromotionVouchers.FirstOrDefault(p => p.COD_VALE.ToString() == Query(c, "codVale") && p.DATA_VALIDADE >= DateTime.Today);
                if (offer == null)
                    return Error(StatusCodes.Status404NotFound, "No such promotion voucher");
                if (offer.ActivatedBy.Contains(CardOf(c).COD_CARTAO))
                    return Error(StatusCodes.Status409Conflict, "The card activated this promotion voucher before");
                offer.ActivatedBy.Add(CardOf(c).COD_CARTAO);
                CardOf(c).Vouchers.Add(new CardVoucher
                {
                    COD_VALE = State.Cards.SelectMany(x => x.Vouchers).Select(v => v.COD_VALE).DefaultIfEmpty(0).Max() + 1,
                    COD_TIPOVALE = offer.COD_TIPOVALE,
                    VALOR = offer.VALOR,
                    DESCRICAO = offer.DESCRICAO,
                    DATA = DateTime.Now,
                    DATA_VALIDADE = offer.DATA_VALIDADE,
                    ATIVO = true,
                });
                return Json(true);
            });
            // An activated voucher is spent: it moves to the redeemed list.
            card.MapPost("Vouchers/ActiveVoucher", (HttpContext c) =>
            {
                var voucher = CardOf(c).Vouchers.FirstOrDefault(v => v.COD_VALE.ToString() == Query(c, "codVale"));
                if (voucher == null)
                    return Error(StatusCodes.Status404NotFound, "The card has no such voucher");
                if (voucher.DATA_RESGATE != null || voucher.DATA_VALIDADE < DateTime.Today)
                    return Error(StatusCodes.Status409Conflict, "The voucher was used or has expired");
                voucher.ATIVO = true;
                voucher.DATA_RESGATE = DateTime.Now;
                return Json(true);
            });
            // The usable vouchers, and the one the points are building.
            card.MapGet("Vouchers/VoucherClientListVitaminas", (HttpContext c) => Json(new
            {
                Vouchers = CardOf(c).Vouchers.Where(v => v.DATA_RESGATE == null && v.DATA_VALIDADE >= DateTime.Today).OrderBy(v => v.DATA_VALIDADE),
                VoucherUnderConstruction = new { VALOR = State.MoneyBalance(CardOf(c)), PONTOS = CardOf(c).Points },
            }));

            loyalty.MapGet("Prizes/ListAll", () => Json(State.Prizes.Select(p => new
            {
                p.CodPremio, p.Nome, p.Pontos, p.Stock, p.ExternalReference, isSoldOff = p.Stock <= 0, p.Date_Start,
            })));
            // All or nothing: every prize in stock and the card's points enough for them all.
            card.MapPost("Prizes/RedeemPrizes", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                var lines = (body["Prizes"] as JArray ?? new JArray()).Select(p => (Code: (long)p["CodPremio"], Quantity: (int)p["Quantidade"])).ToList();
                if (lines.Count == 0 || lines.Any(l => l.Quantity <= 0))
                    return Error(StatusCodes.Status400BadRequest, "No prizes to redeem");
                var prizes = lines.Select(l => (Line: l, Prize: State.Prizes.FirstOrDefault(p => p.CodPremio == l.Code))).ToList();
                if (prizes.Any(p => p.Prize == null))
                    return Error(StatusCodes.Status404NotFound, "No such prize");
                if (prizes.Any(p => p.Prize.Stock < p.Line.Quantity))
                    return Error(StatusCodes.Status409Conflict, "Not enough prizes in stock");
                if (prizes.Sum(p => p.Prize.Pontos * p.Line.Quantity) > CardOf(c).Points)
                    return Error(StatusCodes.Status409Conflict, "Not enough points");
                foreach (var (line, prize) in prizes)
                {
                    prize.Stock -= line.Quantity;
                    CardOf(c).Points -= prize.Pontos * line.Quantity;
                    State.PrizeRedemptions.Add(new PrizeRedemption
                    {
                        COD_CARTAO = CardOf(c).COD_CARTAO,
                        CodPremio = prize.CodPremio,
                        Quantidade = line.Quantity,
                        Pontos = prize.Pontos * line.Quantity,
                        Nome = (string)body["Nome"],
                        Morada = (string)body["Morada"],
                        CodPostal = (string)body["CodPostal"],
                        Localidade = (string)body["Localidade"],
                        CodLoja = (string)body["CodLoja"],
                        Date = DateTime.Now,
                    });
                }
                return Json(true);
            });

            loyalty.MapGet("Stores/v2/all", (HttpContext c) => Json(new
            {
                Items = State.LoyaltyStores.Where(s => Query(c, "codEmpresa") == null || s.CodEmpresa.ToString() == Query(c, "codEmpresa"))
                    .Take(Number(c, "perPage", 10)).Select(s => new { s.COD_LOJA, s.NOME, s.booking_loja_id }),
            }));
            loyalty.MapGet("Brands/getall", (HttpContext c) => Json(new
            {
                Items = State.LoyaltyBrands.Select(b => new { b.Id, b.Name, Description = Text(b.Descriptions, Query(c, "idioma")), b.Image }),
            }));

            card.MapGet("card/ExternalCardList", (HttpContext c) =>
                Json(State.ExternalCardLinks.Where(l => l.COD_CARTAO == CardOf(c).COD_CARTAO).Select(l => new { l.CodCard, l.Date })));
            card.MapPost("card/LinkExternalCard", (HttpContext c) =>
            {
                var number = Query(c, "externalCard")?.Trim();
                if (string.IsNullOrEmpty(number))
                    return Error(StatusCodes.Status400BadRequest, "externalCard is required");
                if (State.ExternalCardLinks.Any(l => l.CodCard == number))
                    return Error(StatusCodes.Status409Conflict, "The external card is linked already");
                State.ExternalCardLinks.Add(new ExternalCardLink { COD_CARTAO = CardOf(c).COD_CARTAO, CodCard = number, Date = DateTime.Now });
                return Json(true);
            });

            card.MapGet("Card/GetCardMBway", (HttpContext c) => Json(State.MBWayCards.Contains(CardOf(c).COD_CARTAO)));
            card.MapPost("Card/SetCardMBway", (HttpContext c) =>
            {
                if (!bool.TryParse(Query(c, "MbWay"), out var on))
                    return Error(StatusCodes.Status400BadRequest, "MbWay must be true or false");
                if (on)
                    State.MBWayCards.Add(CardOf(c).COD_CARTAO);
                else
                    State.MBWayCards.Remove(CardOf(c).COD_CARTAO);
                return Json(true);
            });

            loyalty.MapGet("Surveys", (HttpContext c) =>
            {
                var survey = State.Surveys.FirstOrDefault(s => s.Id.ToString() == Query(c, "id"));
                if (survey == null)
                    return Error(StatusCodes.Status404NotFound, "No such survey");
                return Json(new { Perguntas = survey.Perguntas.Select(p => new { p.Id, Texto = Text(p.Textos, Query(c, "idioma")) }) });
            });
            card.MapPost("Surveys/Bulk", async Task<IResult> (HttpContext c) =>
            {
                var body = await Body(c.Request);
                if ((string)body["CodCartao"] != CardOf(c).COD_CARTAO)
                    return Error(StatusCodes.Status403Forbidden, "CodCartao is not the AccessToken's card");
                var answers = (body["Respostas"] as JArray ?? new JArray()).Select(r => new SurveyAnswer
                {
                    COD_CARTAO = CardOf(c).COD_CARTAO,
                    IdPergunta = (long)r["IdPergunta"],
                    Texto = (string)r["Texto"],
                    Date = DateTime.Now,
                }).ToList();
                if (answers.Count == 0 || answers.Any(a => !State.Surveys.SelectMany(s => s.Perguntas).Any(p => p.Id == a.IdPergunta)))
                    return Error(StatusCodes.Status400BadRequest, "An answer names no survey question");
                State.SurveyAnswers.AddRange(answers);
                return Json(true);
            });
        }

        /// <summary>The challenge with the card's progress: points held or purchases made.</summary>
        static object Challenge(CardChallenge challenge, Card card)
        {
            var progress = challenge.Type == 2 ? card.Points : challenge.Type == 3 ? card.Transactions.Count : 0;
            return new { challenge.Id, challenge.TrophyId, challenge.Type, challenge.Name, challenge.Description, challenge.Target, Progress = Math.Min(progress, challenge.Target) };
        }

        /// <summary>The text in the locale asked for, else the first there is.</summary>
        static string Text(Dictionary<string, string> texts, string locale)
        {
            return texts.FirstOrDefault(t => string.Equals(t.Key, locale, StringComparison.OrdinalIgnoreCase)).Value ?? texts.Values.FirstOrDefault();
        }

        /// <summary>The card's transactions as listed: with their item lines only when asked for.</summary>
        static IEnumerable<object> Listed(IEnumerable<CardTransaction> transactions, bool lines)
        {
            return transactions.Select(t => lines ? t : (object)new { t.ID, t.DATAHORA, t.LOJA, t.Valor_compra, t.Valor_pago });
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
            // The SMS carries a code that sets a new password (Account/ChangePasswordWithCode).
            State.ValidationCodes["reset:" + found.COD_CARTAO] = State.NewCode(6);
            return Json(true);
        }
    }
}
