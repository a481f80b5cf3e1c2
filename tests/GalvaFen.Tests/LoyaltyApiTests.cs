/*
 * Runs the loyalty calls the app makes through a library Manager against the server seed, with a
 * fresh Manager in each test. Sign-in by email, registration by phone, external voucher codes,
 * profile edits and password changes are each checked by their result and then read back. The
 * read-back often goes through a second NewManager, so the effect must hold on the server and not
 * only in the first Manager's state.
 */
using System;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The loyalty calls the app makes, through the library as the app calls them, against the
    /// server stand-in's seed data (the demo card below).
    /// </summary>
    public class LoyaltyApiTests : ServerTest
    {
        /// <summary>
        /// These must match the seed's demo card and the user linked to it.
        /// </summary>
        const string DemoCard = "2900000000017";
        const string DemoEmail = "marta.ribeiro@example.com";
        const string DemoPassword = "Galva2024";

        [Fact]
        public void LoginWithEmail_RightPassword_SignsInTheCardAndItsClient()
        {
            var manager = NewManager();

            // A successful sign-in fills two places with the same card number, the loyalty client
            // and the Manager's user, and marks the user as logged.
            Assert.True(manager.LoyaltyManager.LoginWithEmail(DemoEmail, DemoPassword));

            Assert.Equal(DemoCard, manager.LoyaltyManager.Client.CodCartao);
            Assert.Equal(DemoCard, manager.user.external_card_id);
            Assert.True(manager.UserLogged);
        }

        [Fact]
        public void LoginWithEmail_WrongPassword_IsRefused()
        {
            var manager = NewManager();

            Assert.False(manager.LoyaltyManager.LoginWithEmail(DemoEmail, "wrong"));

            // A refused sign-in leaves no client and no logged user.
            Assert.Null(manager.LoyaltyManager.Client);
            Assert.False(manager.UserLogged);
        }

        [Fact]
        public void RegisterByPhone_WithTheValidationCode_CreatesACardThatLogsIn()
        {
            var manager = NewManager();
            var loyalty = manager.LoyaltyManager;

            // A phone without a user gives false and hands out a four-digit validation code. The
            // country prefix is passed on its own.
            Assert.False(loyalty.UsersExist("961234567", out var code, "+351"));
            Assert.Matches("^[0-9]{4}$", code);
            // As the registration pages fill it once the code is confirmed.
            var register = new UserLoginRegister
            {
                Name = "Rui Costa",
                Email = "rui.costa@example.com",
                Password = "Segredo1",
                ZipCode = "4000-001",
                City = "Porto",
                Birthdate = new DateTime(1990, 5, 3),
                Username = "961234567",
                PhoneNumber = "961234567",
                LoyaltyCard = "961234567",
                Sex = "M",
            };
            Assert.Equal(UserLogin.UserRegisterResult.OK, manager.UserRegister(register));

            Assert.True(loyalty.UsersExist("961234567", out _, "+351"));
            // The same Manager can read the new card, so registering also signs it in.
            Assert.Equal("Rui Costa", loyalty.GetCardInfo().Nome);
            var again = NewManager();
            // A second Manager signs in by phone and password and reaches the same card.
            Assert.True(again.LoyaltyManager.LoginWithPhone("961234567", "Segredo1"));
            Assert.Equal(loyalty.Client.CodCartao, again.LoyaltyManager.Client.CodCartao);
        }

        [Fact]
        public void RedeemedExternalCode_BecomesAVoucher_AndIsRefusedTheSecondTime()
        {
            var manager = NewManager();
            var loyalty = manager.LoyaltyManager;
            Assert.True(loyalty.Login(DemoCard, DemoPassword));
            // Counts are compared relative to this value, so vouchers already in the seed do not
            // matter.
            var before = loyalty.GetVoucherClientList().Count;

            Assert.Equal(Loyalty.ActiveVoucherResult.Ok, loyalty.CreateForExternalVoucher("BEMVINDO5"));

            var vouchers = loyalty.GetVoucherClientList();
            Assert.Equal(before + 1, vouchers.Count);
            // The code becomes a voucher worth 5, dated today and still valid after today.
            Assert.Contains(vouchers, v => v.VALOR == 5m && v.DATA.Date == DateTime.Today && v.DATA_VALIDADE > DateTime.Today);
            Assert.Equal(Loyalty.ActiveVoucherResult.PromotionCodeAllreadyUsed, loyalty.CreateForExternalVoucher("BEMVINDO5"));
        }

        [Fact]
        public void UpdateCardInfo_IsReadBack()
        {
            var manager = NewManager();
            var loyalty = manager.LoyaltyManager;
            Assert.True(loyalty.Login(DemoCard, DemoPassword));

            // As the profile page saves: the card read again, with the edited fields over it.
            var profile = loyalty.GetCardInfo();
            // Only these fields are edited, and the rest stay as read.
            profile.Localidade = "Porto";
            profile.CP = "4050-510";
            profile.Dn = new DateTime(1988, 4, 21);
            Assert.True(loyalty.UpdateCardInfo(profile));

            // The card is read back by access token through another Manager, so the values come
            // from the server. The unchanged Email shows that fields left untouched survive the
            // update.
            var read = NewManager().LoyaltyManager.GetCardInfo(loyalty.Client.AccessToken);
            Assert.Equal("Porto", read.Localidade);
            Assert.Equal("4050-510", read.CP);
            Assert.Equal(new DateTime(1988, 4, 21), read.Dn);
            Assert.Equal(DemoEmail, read.Email);
        }

        [Fact]
        public void ChangePassword_WithAWrongOldPassword_IsRefused()
        {
            var manager = NewManager();
            var loyalty = manager.LoyaltyManager;
            Assert.True(loyalty.Login(DemoCard, DemoPassword));

            // A wrong old password is refused, and the old password still signs in.
            Assert.NotEqual(Loyalty.ChangePasswordResult.Ok, loyalty.ChangePassword("not-it", "Nova2025"));
            Assert.True(NewManager().LoyaltyManager.Login(DemoCard, DemoPassword));

            Assert.Equal(Loyalty.ChangePasswordResult.Ok, loyalty.ChangePassword(DemoPassword, "Nova2025"));
            // After a real change the old password is refused and the new one is accepted.
            Assert.False(NewManager().LoyaltyManager.Login(DemoCard, DemoPassword));
            Assert.True(NewManager().LoyaltyManager.Login(DemoCard, "Nova2025"));
        }
    }
}
