/*
 * Exercises loyalty calls beyond the app's own use, on the loyalty manager and on the Manager and
 * its cart, against the server seed. Server exposes the seed state directly. Tests use it to read
 * the codes the server would send from ValidationCodes, under keys made of "reset:", "identity:"
 * or "link:" plus a card or address. They also use it to change cards, prizes and transactions
 * before the call under test. Most tests start from SignedIn, a fresh Manager logged in with the
 * demo card, and check results both through the library and against server state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The loyalty calls the app does not make, through the library as a caller makes them: the
    /// loyalty API's account, points, vouchers, prizes and card settings, and the platform's loyalty
    /// cards and card checks on a cart from the Manager.
    /// </summary>
    public class LoyaltyExtrasTests : ServerTest
    {
        /// <summary>
        /// The card, phone and password of the seed's demo client.
        /// </summary>
        const string DemoCard = "2900000000017";
        const string DemoPhone = "912345678";
        const string DemoPassword = "Galva2024";

        /// <summary>
        /// This is the state the running server uses, so changes made here are seen by the next
        /// request.
        /// </summary>
        static ApiServer.State Server => ApiServer.ApiHost.State;

        /// <summary>A Manager signed in with the demo card, and so with its platform client.</summary>
        static Manager SignedIn()
        {
            var manager = NewManager();
            // The test stops here if the seed's demo card cannot sign in.
            Assert.True(manager.LoyaltyManager.Login(DemoCard, DemoPassword));
            return manager;
        }

        [Fact]
        public void RegisterUser_WithTheSentCode_SavesTheCard_UntilLogout()
        {
            var loyalty = NewManager().LoyaltyManager;
            // For a phone that already has a card, the code call returns "0". A new phone gets a
            // four-digit code, and a resend gives another.
            Assert.Equal("0", loyalty.SendSecurityValidationCode(DemoPhone));
            Assert.Matches("^[0-9]{4}$", loyalty.SendSecurityValidationCode("961234567"));
            Assert.Matches("^[0-9]{4}$", loyalty.ReSendSecurityValidationCode("961234567"));

            var register = new UserLoginRegister { Name = "Rui Costa", Email = "rui.costa@example.com", Password = "Segredo1", PhoneNumber = "961234567" };
            // Registration hands back the new card's access token.
            Assert.True(loyalty.RegisterUser(register, out var token));

            // The phone reads back the same card and token that the registration gave.
            Assert.Equal(loyalty.Client.CodCartao, loyalty.GetCardAndToken("961234567", out var read));
            Assert.Equal(token, read);
            Assert.Equal("Rui Costa", loyalty.GetClientName());
            // Reloading the saved card yields the same token, so registration saved it.
            loyalty.LoadSavedCard();
            Assert.Equal(token, loyalty.Client.AccessToken);
            // The card has no app user yet: logging in with it creates one, whose password is
            // not the time in its name.
            Assert.True(NewManager().LoyaltyManager.Login("961234567", "Segredo1"));
            var client = Server.Clients.Single(c => c.ExternalCardID == loyalty.Client.CodCartao);
            // Substring(1, 10) takes the ten characters after the first one of the generated
            // username, and the password must not contain them. It throws if the username is
            // shorter than eleven characters.
            Assert.DoesNotContain(client.Username.Substring(1, 10), client.Password);
            // Registering the demo card's phone again with no password is refused.
            Assert.False(loyalty.RegisterUser(new UserLoginRegister { PhoneNumber = DemoPhone, Password = "" }, out _));
            // Logout clears the client, and the client name with it.
            loyalty.Logout();
            Assert.Null(loyalty.Client);
            Assert.Null(loyalty.GetClientName());
        }

        [Fact]
        public void SetPasswordAndChangeAccountEmail_AreReadBack()
        {
            var loyalty = SignedIn().LoyaltyManager;

            Assert.True(loyalty.ChangeAccountEmail("marta.r@example.com"));
            Assert.True(loyalty.SendLinkEmailAccountToken("marta.r@example.com"));
            Assert.True(loyalty.SetPassword("Nova2025", loyalty.Client.AccessToken));

            Assert.Equal("marta.r@example.com", loyalty.GetCardInfo().Email);
            // Sending the link stores a code under "link:" plus the address.
            Assert.True(Server.ValidationCodes.ContainsKey("link:marta.r@example.com"));
            // The old address no longer belongs to the card, so no link is sent to it.
            Assert.False(loyalty.SendLinkEmailAccountToken("marta.ribeiro@example.com"));
            Assert.True(NewManager().LoyaltyManager.Login(DemoCard, "Nova2025"));
        }

        [Fact]
        public void ResetPasswordBySms_TheCodeSetsANewPasswordOnce()
        {
            var loyalty = NewManager().LoyaltyManager;
            Assert.True(loyalty.UserResetPasswordSms(DemoPhone));
            // The reset was asked for by phone, but its code is filed under the card number.
            var code = Server.ValidationCodes["reset:" + DemoCard];

            // A wrong code is refused, the right one works once, and reusing it is refused.
            Assert.Equal(Loyalty.ChangePasswordResult.Error, loyalty.ChangePassword(DemoCard, "000000", "Nova2025"));
            Assert.Equal(Loyalty.ChangePasswordResult.Ok, loyalty.ChangePassword(DemoCard, code, "Nova2025"));
            Assert.Equal(Loyalty.ChangePasswordResult.Error, loyalty.ChangePassword(DemoCard, code, "Outra2025"));
            Assert.True(NewManager().LoyaltyManager.Login(DemoCard, "Nova2025"));
        }

        [Fact]
        public void UpdateClientInformation_ReadsTheCardAgain()
        {
            var loyalty = SignedIn().LoyaltyManager;
            Assert.Equal("Marta Ribeiro", loyalty.GetClientName());
            Server.CardByCode(DemoCard).NOME = "Marta R. Ribeiro";
            // The name is held from sign-in, so a server-side change is not seen yet.
            Assert.Equal("Marta Ribeiro", loyalty.GetClientName());

            // Reading the card again picks up the new name in both GetClientName and Client.
            Assert.True(loyalty.UpdateClientInformation());

            Assert.Equal("Marta R. Ribeiro", loyalty.GetClientName());
            Assert.Equal("Marta R. Ribeiro", loyalty.Client.Nome);
            loyalty.Logout();
            // Without a signed-in client there is nothing to read, so the call gives false.
            Assert.False(loyalty.UpdateClientInformation());
        }

        [Fact]
        public void PointsStatisticsRankingAndChallenges_ComeFromTheCard()
        {
            // A second card with 5000 points gives the ranking two entries, so the demo card's
            // 1280 ranks second of two.
            Server.Cards.Add(new ApiServer.Card { COD_CARTAO = "2900000000024", AccessToken = "other", Points = 5000 });
            var loyalty = SignedIn().LoyaltyManager;

            Assert.Equal(1280, loyalty.Getpoints());
            Assert.Equal(16.32m, loyalty.GetCardStatistic().Discount);
            var ranking = loyalty.GetCurrentRanking();
            Assert.Equal((2, 1280m, 2), (ranking.Position, ranking.Points, ranking.Total));
            Assert.Equal(new[] { 1280m, 6m }, loyalty.GetClientChallenges().Select(c => c.Progress));
            // Trophy 12 maps to one purchase challenge with target 10.
            var byTrophy = Assert.Single(loyalty.GetClientChallengesByTrophies(new List<long> { 12 }));
            Assert.Equal((Loyalty.challengeTypeEnum.COMPRA, 10m), (byTrophy.Type, byTrophy.Target));
            // Only asked with item details, each purchase comes with its lines.
            var detailed = loyalty.GetTransactionsWithItemsDetails();
            // There are six purchases. The newest one's lines add up to 42.50, and its first line
            // is two of one item for 19.00.
            Assert.Equal((6, 42.50m), (detailed.Count, detailed[0].LINHAS.Sum(l => l.VALOR)));
            Assert.Equal(("Bitoque", 2m, 19.00m), (detailed[0].LINHAS[0].DESCRICAO, detailed[0].LINHAS[0].QUANTIDADE, detailed[0].LINHAS[0].VALOR));
            // The plain list leaves LINHAS null.
            Assert.Null(loyalty.GetTransactions()[0].LINHAS);
            // A purchase 2 € off since the statistic was read: the discounts asked for next count it.
            Server.Cards.Single(c => c.COD_CARTAO == "2900000000017").Transactions.Add(new ApiServer.CardTransaction { Valor_compra = 10, Valor_pago = 8 });
            // The added purchase paid 8 of its 10, so the discount grows from 16.32 to 18.32.
            Assert.Equal(18.32m, loyalty.GetCardStatisticDiscounts().Discount);
        }

        [Fact]
        public void RegisterTransactionQRCode_AddsThePurchaseAndItsPoints_Once()
        {
            var loyalty = SignedIn().LoyaltyManager;

            // The seed's QR code adds its purchase and 120 points, so 1280 becomes 1400.
            Assert.True(loyalty.RegisterTransactionQRCode("GF-QR-7F3K9"));

            Assert.Equal(1400, loyalty.Getpoints());
            var newest = loyalty.GetTransactionsWithItemsDetails().First();
            // The purchase keeps its store, its paid value and a date one day before today.
            Assert.Equal(("GalvaFen Ribeira", 24.60m, DateTime.Today.AddDays(-1)), (newest.LOJA, newest.Valor_pago, newest.DATAHORA.Date));
            // The same code again, or an unknown one, is refused, and the points stay at 1400.
            Assert.False(loyalty.RegisterTransactionQRCode("GF-QR-7F3K9"));
            Assert.False(loyalty.RegisterTransactionQRCode("GF-QR-00000"));
            Assert.Equal(1400, loyalty.Getpoints());
        }

        [Fact]
        public void PromotionVoucher_Activated_BecomesAVoucherOfTheCard()
        {
            var loyalty = SignedIn().LoyaltyManager;
            var offer = Assert.Single(loyalty.GetPromotionVouchers());
            Assert.Equal((9001L, 15m), (offer.COD_VALE, offer.VALOR));

            Assert.True(loyalty.ActivePromotionVoucher(offer.COD_VALE));

            // Once activated, the offer leaves the list and appears among the card's vouchers with
            // the same expiry. A second activation is refused.
            Assert.Empty(loyalty.GetPromotionVouchers());
            Assert.Contains(loyalty.GetClientVouchers(true), v => v.VALOR == 15m && v.DATA_VALIDADE == offer.DATA_VALIDADE);
            Assert.False(loyalty.ActivePromotionVoucher(offer.COD_VALE));
        }

        [Fact]
        public void ActiveVoucher_MovesItToTheUsedList()
        {
            var loyalty = SignedIn().LoyaltyManager;
            Assert.Equal(new[] { 10m, 5m }, loyalty.GetClientVouchers().Select(v => v.VALOR));
            // The voucher being built from points is worth 12.80 for the card's 1280 points, one
            // cent a point.
            var building = loyalty.VoucherUnderConstruction();
            Assert.Equal((12.80m, 1280m), (building.VALOR, building.PONTOS));

            var code = loyalty.GetVoucherClientList().Single(v => v.VALOR == 5m).COD_VALE;

            Assert.True(loyalty.ActiveVoucher(code));

            Assert.Equal(new[] { 10m }, loyalty.GetClientVouchers(true).Select(v => v.VALOR));
            var used = loyalty.GetVoucherClientListRedeemed().First();
            // The used voucher heads the redeemed list with today's redemption date, and using it
            // again is refused.
            Assert.Equal((code, 5m, DateTime.Today), (used.COD_VALE, used.VALOR, used.DATA_RESGATE.Value.Date));
            Assert.False(loyalty.ActiveVoucher(code));
        }

        [Fact]
        public void RedeemPrizes_TakesTheSelectionsPointsOff_OrIsRefusedWhenPointsAreShort()
        {
            var manager = SignedIn();
            var loyalty = manager.LoyaltyManager;
            var prizes = loyalty.GetAvailablePrizes();
            Assert.Equal(3, prizes.Count);
            Assert.Equal(new[] { "GF-SOB-01", "GF-JAN-02" }, loyalty.GetReferenceAvailablePrizes().Select(p => p.ExternalReference));
            var dinner = prizes.Single(p => p.Nome == "Jantar para dois");
            var dessert = prizes.Single(p => p.Nome == "Sobremesa caseira");

            // The dinner for two takes 2500 points; the card has 1280.
            Assert.Equal(2500m, dinner.Pontos);
            manager.AddToLoyaltyPrizesSelect(dinner.CodPremio, 1);
            // 1280 points cannot cover 2500, so redeeming is refused and no points are taken.
            Assert.False(loyalty.RedeemPrizes("Marta Ribeiro", "Rua dos Remédios 12", "1100-441", "Lisboa"));
            Assert.Equal(1280, loyalty.Getpoints());

            // Resetting the selection drops the dinner before the dessert is chosen.
            manager.ResetLoyaltyPrizesSelect();
            manager.AddToLoyaltyPrizesSelect(dessert.CodPremio, 1);
            manager.AddToLoyaltyPrizesSelect(dessert.CodPremio, 2);
            // A second add for the same prize replaces the quantity: 1 then 2 gives 2, not 3.
            Assert.Equal(2, manager.GetLoyaltyPrizesSelect(dessert.CodPremio));
            Assert.True(loyalty.RedeemPrizes("Marta Ribeiro", "Rua dos Remédios 12", "1100-441", "Lisboa"));

            // Two desserts take 600 points, 300 each, so 1280 becomes 680 and the prize's stock
            // ends at 18.
            Assert.Equal(680, loyalty.Getpoints());
            Assert.Equal(18, Server.Prizes.Single(p => p.CodPremio == dessert.CodPremio).Stock);
        }

        [Fact]
        public void ReferencePrizes_InStockFirst_ThenTheSoldOut()
        {
            // The dessert starts earlier than the dinner but is sold out.
            Server.Prizes.Single(p => p.ExternalReference == "GF-SOB-01").Stock = 0;

            var prizes = NewManager().LoyaltyManager.GetReferenceAvailablePrizes();

            // Sold-out prizes go after those in stock, even when they start earlier.
            Assert.Equal(new[] { "GF-JAN-02", "GF-SOB-01" }, prizes.Select(p => p.ExternalReference));
        }

        [Fact]
        public void LoyaltyStores_AreMatchedToThePlatformStores_AndBrandsComeInTheLanguage()
        {
            var loyalty = NewManager().LoyaltyManager;

            // Each loyalty store carries the platform store it matches. The third matches none, so
            // its name reads null.
            Assert.Equal(new[] { "GalvaFen Alfama", "GalvaFen Ribeira", null }, loyalty.GetStores().Select(s => s.Store?.entity.Name));
            var brand = Assert.Single(loyalty.GetSBrands());
            Assert.Equal(("GalvaFen", "Cozinha portuguesa em três casas."), (brand.Name, brand.Description));
        }

        [Fact]
        public void LinkedExternalCard_ShowsInTheList_AndMBWayIsKept()
        {
            var loyalty = SignedIn().LoyaltyManager;
            Assert.Empty(loyalty.GetExternalCards());

            Assert.True(loyalty.LinkExternalCard("PT-PARCEIRO-4471"));

            Assert.Equal("PT-PARCEIRO-4471", Assert.Single(loyalty.GetExternalCards()).CodCard);
            // Linking the same card twice is refused.
            Assert.False(loyalty.LinkExternalCard("PT-PARCEIRO-4471"));
            // MBWay starts off and keeps the value that is set.
            Assert.False(loyalty.GetMBWay());
            Assert.True(loyalty.SetMBWay(true));
            Assert.True(loyalty.GetMBWay());
        }

        [Fact]
        public void SurveyAnswers_ToItsQuestions_AreKept()
        {
            var loyalty = SignedIn().LoyaltyManager;
            var questions = loyalty.GetSurveyQuestions(1);
            Assert.Equal("Como avalia a sua última visita?", questions[0].Texto);

            Assert.True(loyalty.SendSurveyResponse(questions.Select(q => new Resposta { IdPergunta = q.Id, Texto = "Muito bem" }).ToList()));

            // The server keeps one answer per question, in question order.
            Assert.Equal(new[] { 101L, 102L }, Server.SurveyAnswers.Select(a => a.IdPergunta));
            // An answer to an unknown question is refused.
            Assert.False(loyalty.SendSurveyResponse(new List<Resposta> { new Resposta { IdPergunta = 999, Texto = "?" } }));
        }

        [Fact]
        public async Task SavedLoyaltyCards_DeletedAndSavedAgainFromTheCart()
        {
            var manager = SignedIn();
            var saved = Assert.Single(await manager.GetLoyaltyCardsAsync());
            Assert.Equal(DemoCard, saved.CardNumber);

            Assert.True(await manager.DeleteLoyaltyCard(saved.ID));
            Assert.Empty(await manager.GetLoyaltyCardsAsync());
            // Deleting the card again is refused, since it is gone.
            Assert.False(await manager.DeleteLoyaltyCard(saved.ID));

            manager.CreateCart(1);
            // Setting the card on a cart with true saves it to the list again.
            await manager.CurrentCart.SetLoyaltyCard(DemoCard, true);
            Assert.Equal(DemoCard, Assert.Single(await manager.GetLoyaltyCardsAsync()).CardNumber);
        }

        [Fact]
        public async Task SetLoyaltyCard_InAStoreWithLoyalty_GivesTheBalance_AndCleaningAbortsIt()
        {
            var manager = SignedIn();
            // Store 1 uses loyalty and store 3 does not.
            Assert.True(manager.UseLoyalty(1));
            Assert.False(manager.UseLoyalty(3));
            manager.CreateCart(1);

            await manager.SetLoyaltyCard(DemoCard, 1);

            var cart = manager.CurrentCart;
            var info = cart.LoyaltyCardInformation;
            // The cart receives the card's balance: 1280 points worth 12.80, and its two vouchers.
            Assert.Equal((1280, 12.80m, 2), (info.PointsBalance, info.MoneyBalance, info.Vouchers.Count));
            // Setting the card opened exactly one loyalty transaction, and the cart holds its
            // token.
            var transaction = Assert.Single(Server.LoyaltyTransactions);
            Assert.Equal((transaction.Token, DemoCard), (cart.LoyaltyToken, cart.LoyaltyCard));
            // CleanLoyalty aborts the open transaction and clears the cart's token.
            cart.CleanLoyalty();
            Assert.Equal("Aborted", transaction.Status);
            Assert.Null(cart.LoyaltyToken);
        }

        [Fact]
        public void LoyaltyTokenForPromos_StaysOpenUntilAborted()
        {
            var manager = NewManager();
            // The promotions token needs no sign-in, and this cart is in store 2.
            manager.CreateCart(2);
            var cart = manager.CurrentCart;

            cart.CreateLoyaltyTokenForPromos();

            var transaction = Assert.Single(Server.LoyaltyTransactions);
            Assert.Equal((transaction.Token, "Open"), (cart.LoyaltyToken, transaction.Status));
            cart.AbortLoyalty();
            // Aborting also tags the transaction with the cart's ID as LocalAppId.
            Assert.Equal(("Aborted", cart.ID.ToString()), (transaction.Status, transaction.LocalAppId));
        }

        [Fact]
        public async Task ZalrenoIdentityCode_SentToAChannel_IsTakenOnce_AndAWrongOneIsRefused()
        {
            var manager = NewManager();
            var channels = await manager.ZalrenoObtainCommunicationChannels(DemoCard);
            // The channels are the card's email and phone in the seed.
            Assert.Equal(("marta.ribeiro@example.com", DemoPhone), (channels.email, channels.cellphone));

            Assert.True(await manager.ZalrenoSendIdentityCode(DemoCard, Manager.ZalrenoChannel.cellphone));
            // The sent code is filed under "identity:" plus the card number.
            var code = Server.ValidationCodes["identity:" + DemoCard];

            // A wrong code is refused, the right one is accepted once, and reusing it is refused.
            Assert.False(await manager.ZalrenoValidateIdentityCode(DemoCard, "000000", 1));
            Assert.True(await manager.ZalrenoValidateIdentityCode(DemoCard, code, 1));
            Assert.False(await manager.ZalrenoValidateIdentityCode(DemoCard, code, 1));
        }

        [Fact]
        public async Task ZalrenoCardValueAndPin_OfTheCartsCard()
        {
            var manager = SignedIn();
            manager.CreateCart(1);
            var cart = manager.CurrentCart;
            // The card set on the cart asks for a PIN as its authorization.
            Assert.Equal(CardInformation.AuthorizationTypeEnum.Pin, cart.SetLoyaltyCard().AuthorizationType);

            Assert.True(await cart.ZalrenoObtainCardValueUseAuthorization(DemoPhone, 10m));
            Assert.False(await cart.ZalrenoObtainCardValueUseAuthorization(DemoPhone, 20m));
            // Only the granted authorization of 10 is recorded, and the request for 20 is refused.
            Assert.Equal(10m, Assert.Single(Server.CardValueAuthorizations).Value);

            // The right PIN is accepted before the wrong ones begin.
            Assert.True((await cart.LoyaltyValidatePIN("2468")).Response);
            // A wrong PIN is refused; the third in a row blocks the card, right PIN or not.
            var wrong = await cart.LoyaltyValidatePIN("1111");
            Assert.False(wrong.Response || wrong.Blocked);
            await cart.LoyaltyValidatePIN("1111");
            Assert.True((await cart.LoyaltyValidatePIN("1111")).Blocked);
            Assert.False((await cart.LoyaltyValidatePIN("2468")).Response);
        }
    }
}
