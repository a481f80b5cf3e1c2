/*
 * Each test drives the library's Manager through its account calls against the test server behind
 * ApiHost, and then checks two things: what the Manager now holds (user, GetUserProfile,
 * LoyaltyManager.Client) and what the server recorded in ApiHost.State. NewManager gives each
 * caller a Manager with its own key chain, while ManagerOn lets two Managers share one
 * MemoryKeyChain, which is how a restart of the same phone is played. A second, fresh Manager is
 * often used to log in again, so that a change counts only if the server kept it.
 */
using System;
using System.Linq;
using ApiServer;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The platform account calls of the library's Manager (register, log in, profile, favourites,
    /// addresses, photo, devices), as a caller makes them, against the server stand-in.
    /// </summary>
    public class AccountTests : ServerTest
    {
        /// <summary>
        /// Card number, login token and password of a client the server already holds: the card
        /// logs in with DemoPassword, the token with DemoCard, and that client comes back as client
        /// 1.
        /// </summary>
        const string DemoCard = "2900000000017";
        const string DemoToken = "7d1f3b2a9c4e4f0e8a6b5c3d2e1f0a9b";
        const string DemoPassword = "Galva2024";
        /// <summary>
        /// The password every client made by Registered gets, so later logins by user name can
        /// reuse it.
        /// </summary>
        const string Password = "Segredo1";

        /// <summary>A Manager built as NewManager builds it, on the key chain given (the same phone after a restart).</summary>
        static Manager ManagerOn(MemoryKeyChain keys)
        {
            // The API address comes from GALVAFEN_API_URL; only the key chain varies between
            // calls, so a second Manager on the same keys finds what the first one saved.
            return new Manager("YOUR_APP_ID", "YOUR_AUTH_KEY", keys, Environment.GetEnvironmentVariable("GALVAFEN_API_URL"),
                1, 1009, "YOUR_HOTSPOT", true, false, null, false, false, null, null);
        }

        /// <summary>A new Manager signed in as a client just registered with the form.</summary>
        static Manager Registered(string username)
        {
            var manager = NewManager();
            // Registration is asserted here, so a broken register fails at this line rather than
            // later; the returned Manager stays signed in as the new client.
            Assert.Equal(UserLogin.UserRegisterResult.OK, manager.UserRegister(username, Password, "Ana Silva", UserProfile.SexEnum.Female, null, username + "@example.com"));
            return manager;
        }

        [Fact]
        public void UserRegister_Form_MakesTheClient_ATakenUserNameIsReported()
        {
            // A name nobody holds answers false, and the out parameter still carries a four-digit
            // code.
            Assert.False(NewManager()._UsersExist("ana.silva", out var code));
            Assert.Matches("^[0-9]{4}$", code);

            var manager = Registered("ana.silva");

            Assert.NotEqual(0, manager.user.client_id);
            Assert.True(manager._UsersExist("ana.silva", out _));
            // The second name differs only in letter case, and any result but OK passes, so the
            // taken-name check must ignore case.
            Assert.NotEqual(UserLogin.UserRegisterResult.OK, NewManager().UserRegister("Ana.Silva", "x", "Outra", UserProfile.SexEnum.Male, null, "outra@example.com"));
            // An error page that is not JSON (an address serving no API: 404, no body) is an error.
            var offline = new Manager("YOUR_APP_ID", "YOUR_AUTH_KEY", new MemoryKeyChain(), ServerFixture.Address + "none/");
            // Both UserRegister overloads must turn the failed reply into ERROR rather than throw.
            Assert.Equal((UserLogin.UserRegisterResult.ERROR, UserLogin.UserRegisterResult.ERROR), (offline.UserRegister("rui", Password, "Rui", UserProfile.SexEnum.Male, null, "rui@example.com"),
                offline.UserRegister(new UserLoginRegister { Username = "rui", Password = Password })));
        }

        [Fact]
        public void UserRegister_WithALoyaltyCardMadeForIt_SignsInTheClientAndItsCard()
        {
            var manager = NewManager();
            // The code the loyalty registration needs is sent first.
            Assert.False(manager.LoyaltyManager.UsersExist("961234567", out _, "+351"));
            var register = new UserLoginRegister { Name = "Rui Costa", Email = "rui.costa@example.com", Password = Password, PhoneNumber = "961234567", LoyaltyCard = "961234567", Sex = "M" };

            // The card the client gets is the first of the two numbers passed, and it shows both
            // in the loyalty client and in the platform profile.
            Assert.Equal(UserLogin.UserRegisterResult.OK, manager.UserRegister(register, true, "2900000000100", "2900000000199"));

            Assert.Equal("2900000000100", manager.LoyaltyManager.Client.CodCartao);
            Assert.Equal("2900000000100", manager.GetUserProfile().ExternalCardID);
            Assert.True(manager.UserLogged);
        }

        [Fact]
        public void ValidateAndChangeUserName_TheCardTakesTheFreeNumber_TakenOnesAreRefused()
        {
            var manager = NewManager();
            Assert.True(manager.LoyaltyManager.Login(DemoCard, DemoPassword));

            // The card's own number and another number that already exists on the server are both
            // refused; only a free number validates and yields a four-digit code.
            Assert.False(manager.ValidateNewUserName(DemoCard, out _));
            Assert.False(manager.ValidateNewUserName("912345678", out _));
            Assert.True(manager.ValidateNewUserName("961111111", out var code));
            Assert.Matches("^[0-9]{4}$", code);
            Assert.True(manager.ChangeUserName("961111111"));

            Assert.Equal("961111111", manager.LoyaltyManager.Client.CodCartao);
            // Signing in again from what was saved must already see the new card number as
            // external_card_id.
            Assert.True(manager.UserLogin(true));
            Assert.Equal("961111111", manager.user.external_card_id);
        }

        [Fact]
        public void UserLogin_RightPasswordSignsIn_WrongIsRefused_LogoutSignsOut()
        {
            var registered = Registered("ana.silva");
            var manager = NewManager();

            Assert.False(manager.UserLogin("ana.silva", "wrong"));
            // A refused login leaves user null rather than holding a half-made session.
            Assert.Null(manager.user);
            Assert.True(manager.UserLogin("ana.silva", Password));
            // The same user name on a separate Manager reaches the client the first Manager
            // registered.
            Assert.Equal(registered.user.client_id, manager.user.client_id);

            Assert.True(manager.UserLogout());
            Assert.Null(manager.user);
        }

        [Fact]
        public void LoginFromLoyaltyToken_SignsInTheCardsClient_ARestartSignsInAgainFromTheSavedToken()
        {
            var keys = new MemoryKeyChain();
            var manager = ManagerOn(keys);
            // A token the server does not know is refused.
            Assert.False(manager.UserLoginFromLoyalty("not-a-token"));
            Assert.True(manager.UserLoginFromLoyalty(DemoToken, DemoCard));
            Assert.Equal(DemoCard, manager.GetUserProfile().ExternalCardID);
            // The card then also logs in through the loyalty side with its password.
            Assert.True(manager.LoyaltyManager.Login(DemoCard, DemoPassword));

            var again = ManagerOn(keys);

            // The second Manager shares only the key chain, yet it signs in as client 1 from it,
            // and with a newly issued access token, not the saved one.
            Assert.True(again.UserLogin(true));
            Assert.Equal(1, again.user.client_id);
            Assert.NotEqual(manager.user.access_token, again.user.access_token);
        }

        [Fact]
        public void UserResetPassword_KnownEmailIsRecorded_UnknownIsRefused()
        {
            Registered("ana.silva");
            var manager = NewManager();

            Assert.True(manager.UserResetPassword("ana.silva@example.com"));
            // Assert.Single requires that ApiHost.State holds only this test's reset request; the
            // unknown address below must add none and returns false.
            Assert.Equal("ana.silva@example.com", Assert.Single(ApiHost.State.ResetRequests).Email);
            Assert.False(manager.UserResetPassword("nobody@example.com"));
        }

        [Fact]
        public void UserChangePassword_WrongOldIsRefused_TheNewOneLogsIn()
        {
            var manager = Registered("ana.silva");

            Assert.False(manager.UserChangePassword("wrong", "Nova2025"));
            Assert.True(manager.UserChangePassword(Password, "Nova2025"));

            // Fresh Managers are used, so neither login can lean on the session of the Manager
            // that changed the password.
            Assert.False(NewManager().UserLogin("ana.silva", Password));
            Assert.True(NewManager().UserLogin("ana.silva", "Nova2025"));
        }

        [Fact]
        public void UserLoginSocial_SameIdSignsInTheSameClient_AnotherIdANewOne()
        {
            var manager = NewManager();
            // The photo URL given at the first social login becomes the profile's Image.
            Assert.True(manager.UserLoginSocial(Manager.LoginMode.Google, "g-1001", "token-a", "Ana Silva", "ana@example.com", null, "https://photos.example/ana.jpg"));
            var clientId = manager.user.client_id;
            Assert.Equal("https://photos.example/ana.jpg", manager.GetUserProfile().Image);

            var again = NewManager();
            // The same provider id with another token and no photo still reaches the same client.
            Assert.True(again.UserLoginSocial(Manager.LoginMode.Google, "g-1001", "token-b", "Ana Silva", "ana@example.com", null, null));
            Assert.Equal(clientId, again.user.client_id);
            // A different provider and id make a new client.
            Assert.True(again.UserLoginSocial(Manager.LoginMode.Apple, "a-2002", "token-c", "Rui Costa", "rui@example.com", null, null));
            Assert.NotEqual(clientId, again.user.client_id);
        }

        [Fact]
        public void Profile_UpdateAndUploadedPhoto_AreReadBackAtTheNextLogin()
        {
            var manager = Registered("ana.silva");
            // A newly registered client starts with language 1, both as the Manager's current
            // language and in its profile.
            Assert.Equal((1, 1), (manager.CurrentLanguage.LanguageID, manager.GetUserProfile().PreferedLanguageID));

            // The profile read after the update is the one the server answered.
            Assert.Equal(2, manager.UpdateUserProfile(new UserProfile { PreferedLanguageID = 2 }).PreferedLanguageID);
            Assert.Equal(2, manager.GetUserProfile().PreferedLanguageID);
            // The bytes are only what the server is expected to store and return, so they are
            // compared unchanged below.
            Assert.True(manager.UploadUserPhoto(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }));

            var image = manager.GetUserProfile().Image;
            // The profile's Image is the key under which the server keeps the uploaded bytes.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, ApiHost.State.Photos[image]);
            var again = NewManager();
            Assert.True(again.UserLogin("ana.silva", Password));
            // Both the photo and the language set before survive a fresh login by a new Manager.
            Assert.Equal((image, 2), (again.GetUserProfile().Image, again.GetUserProfile().PreferedLanguageID));
        }

        [Fact]
        public void SubmittedImages_AreTheClientsOwn_NewestFirst()
        {
            var manager = NewManager();
            Assert.True(manager.UserLoginFromLoyalty(DemoToken, DemoCard));

            var images = manager.UserGetSubmitedImages();

            // The demo client's images come newest first, as stores 1 then 2; the first is dated
            // three days back, and only its day is compared.
            Assert.Equal(new long[] { 1, 2 }, images.Select(i => i.StoreID));
            Assert.Equal(("galvafen/clients/1/alfama-fado.jpg", DateTime.Today.AddDays(-3)), (images[0].ImagePath, images[0].Date.Date));
            // A client that has just registered has submitted nothing, so the list is empty rather
            // than null.
            Assert.Empty(Registered("ana.silva").UserGetSubmitedImages());
        }

        [Fact]
        public void ForgetClient_TheClientCanNoLongerLogIn()
        {
            var manager = Registered("ana.silva");

            Assert.True(manager.ForgetClient());

            // After forgetting, the old credentials are refused on a new Manager.
            Assert.False(NewManager().UserLogin("ana.silva", Password));
        }

        [Fact]
        public void FavouritesAndAddresses_AddedAreListed_ADeletedFavouriteIsGone()
        {
            var manager = Registered("ana.silva");
            var store = manager.GetStore(3);

            Assert.True(manager.AddStoreToFavorite(store));
            Assert.Equal(new long[] { 3 }, manager.GetFavoriteStores().Select(s => s.store.StoreID));
            Assert.True(manager.DeleteFavoriteStore(store, true));
            Assert.Empty(manager.GetFavoriteStores(true));
            // Deleting a favourite that is already gone returns false.
            Assert.False(manager.DeleteFavoriteStore(store, true));

            var added = manager.UserAddAddress("Lisboa", "Rua Augusta 10", "1100-053", "Lisboa", "Casa");
            var address = Assert.Single(manager.UserGetAddresses());
            // The address handed back by UserAddAddress carries the same AddressID the listing
            // later gives.
            Assert.Equal((added.AddressID, "Rua Augusta 10", "Casa"), (address.AddressID, address.Street, address.Description));
        }

        [Fact]
        public void Devices_SavedInfoIsRegistered_WithTheClientOnceLoggedIn()
        {
            const string uuid = "a1b2c3d4-e5f6-4711-8899-aabbccddeeff";
            var manager = NewManager();
            Assert.True(manager.SaveDeviceInfo((int)Manager.PlatformEnum.Android, uuid, "fcm-1", "Pixel", "Pixel 8"));
            // The platform saved by SaveDeviceInfo is the one GetDevicePlatform reads back.
            Assert.Equal(Manager.PlatformEnum.Android, manager.GetDevicePlatform());

            manager.RegisterDevice(Manager.PlatformEnum.Android, uuid, "fcm-2", "Pixel", "Pixel 8");
            // Registering before any login records the device with no client.
            Assert.Null(Assert.Single(ApiHost.State.DeviceRegistrations).ClientId);
            Assert.True(manager.UserLoginFromLoyalty(DemoToken, DemoCard));

            // After the loyalty login there is still exactly one registration, now tied to client
            // 1 with the second push token, so the login updates the device record rather than
            // adding one.
            var registration = Assert.Single(ApiHost.State.DeviceRegistrations);
            Assert.Equal((uuid, "fcm-2", "Pixel 8", (long?)1), (registration.DeviceUID, registration.FCMToken, registration.DeviceModel, registration.ClientId));
        }
    }
}
