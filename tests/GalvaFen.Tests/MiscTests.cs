/*
 * Each test makes a fresh Manager through NewManager, or builds its own for log upload, and calls
 * one area of the library the way an app would. It then checks the returned values against the
 * seeded data. For server-side effects it reads ApiServer.ApiHost.State directly, including stored
 * analytics sessions, uploaded logs and the employee record the test changes. The log-upload test
 * owns a temporary folder and deletes it whatever its asserts do.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// Chat, content by group, business directories, adverts, analytics, log upload, employees and
    /// occupancy, through the library as a caller runs them, against the server stand-in's seed.
    /// </summary>
    public class MiscTests : ServerTest
    {
        /// <summary>
        /// The pattern requires the prefix followed by exactly nine digits, so a masked value that
        /// lost a digit or grew one fails. A hundred rounds make it likely that a problem key is
        /// drawn at least once.
        /// </summary>
        [Fact]
        public void MaskCardCode_MasksEveryNineDigitCard()
        {
            // The key is drawn at random, and some keys pick a one-digit value of the series.
            for (var i = 0; i < 100; i++)
                Assert.Matches("^GF[0-9]{9}$", Utils.MaskCardCode("910000017", "GF"));
        }

        [Fact]
        public void Chat_ASentMessage_ReadsBackAfterTheThingsMessages()
        {
            // The client signs in first. The thread for tag "store" and id 1 then holds exactly
            // one seeded greeting before anything is sent.
            var manager = NewManager();
            Assert.True(manager.LoyaltyManager.Login("2900000000017", "Galva2024"));
            Assert.Equal("Olá! Em que podemos ajudar?", Assert.Single(manager.GetChatMessages("store", 1)).Message);

            Assert.True(manager.SendChatMessage(new ChatMessage { Tags = "store", ExternalId = 1, Message = "Têm mesa para quatro às 20h?" }));

            // The sent message must come back last in the thread, under the signed-in client's id
            // even though the message object set none. Thread 2 of the same tag stays empty, so
            // threads are kept apart by ExternalId.
            var last = manager.GetChatMessages("store", 1).Last();
            Assert.Equal("Têm mesa para quatro às 20h?", last.Message);
            Assert.Equal(manager.user.client_id, last.ClientID);
            Assert.Empty(manager.GetChatMessages("store", 2));
        }

        [Fact]
        public void GetCms_ByGroupName_GivesTheGroupsPages_AsByItsId()
        {
            var manager = NewManager();

            // Asking by group name must give pages 2, 4 and 6, in the same title order as asking
            // by the group's id 1 with the flag true. With 1 as the first argument, id 2 yields a
            // single page.
            var byName = manager.GetCms(2, "Conceito").ToList();

            Assert.Equal(new long[] { 2, 4, 6 }, byName.Select(c => c.CmsID));
            Assert.Equal(manager.GetCms(2, 1L, true).Select(c => c.Title), byName.Select(c => c.Title));
            Assert.Equal("Sobre nós", Assert.Single(manager.GetCms(1, 2L)).Title);
        }

        [Fact]
        public void BusinessDirectories_AndTheDepartmentsOfEach()
        {
            var manager = NewManager();

            var directories = manager.GetBusinessDirectories();

            // Directories come back in the seeded order. The first one's departments all carry its
            // id 1.
            Assert.Equal(new[] { "Fornecedores", "Parceiros" }, directories.Select(d => d.Name));
            var departments = manager.GetBusinessDirectoryDepartments(directories[0].BusinessDirectoryId);
            Assert.Equal(new[] { "Peixe", "Vinhos" }, departments.Select(d => d.Name));
            Assert.All(departments, d => Assert.Equal(1, d.BusinessDirectoryId));
        }

        [Fact]
        public async Task Advertising_AllForTheAppsLanguageAndForAShopping()
        {
            var manager = NewManager();

            // Three adverts in all. The app-level advert is checked by its image path. Shopping 1
            // maps to advert 3, and shopping 2 has none, so the call returns null rather than
            // throwing.
            Assert.Equal(3, (await manager.GetAdvertising()).Count);
            Assert.Equal("galvafen/ads/outono-pt.png", manager.GetAdvertisingForApp().Path);
            Assert.Equal(3, (await manager.GetAdvertisingForShopping(1)).Id);
            Assert.Null(await manager.GetAdvertisingForShopping(2));
        }

        [Fact]
        public async Task SaveApplicationAnalyticsSession_IsKept()
        {
            // The start time is captured before the call so the stored StartDate can be compared
            // exactly with it.
            var start = DateTime.Now.AddMinutes(-5);

            await NewManager().SaveApplicationAnalyticsSession(new ApplicationAnalyticsSession { DeviceUID = "device-1", StartDate = start, EndDate = DateTime.Now });

            // Reads the session dictionary the server stored, to show the fields arrived
            // unchanged.
            var session = Assert.Single(ApiServer.ApiHost.State.AnalyticsSessions);
            Assert.Equal("device-1", (string)session["DeviceUID"]);
            Assert.Equal(start, (DateTime)session["StartDate"]);
        }

        [Fact]
        public async Task SendLogFiles_UploadsTheLoggedFailures_AndDeletesTheFiles()
        {
            // A unique folder under the temp path keeps this run's log files apart from other
            // runs. The finally block removes it.
            var logPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // As a caller that logs failed calls builds it.
            var manager = new Manager("YOUR_APP_ID", "YOUR_AUTH_KEY", new MemoryKeyChain(), Environment.GetEnvironmentVariable("GALVAFEN_API_URL"),
                1, 1009, "YOUR_HOTSPOT", true, false, null, false, true, logPath, null);
            try
            {
                // Without signing in, the chat call returns null. The request is logged, and
                // SendLogFiles later uploads it.
                Assert.Null(manager.GetChatMessages("store", 1));

                Assert.True(await manager.SendLogFiles());

                // Exactly one upload is expected, naming the chat endpoint. The HTTP_LOGS
                // subfolder is left with no files.
                Assert.Contains("api/chat/GetChat", Assert.Single(ApiServer.ApiHost.State.UploadedLogs).Content);
                Assert.Empty(Directory.GetFiles(Path.Combine(logPath, "HTTP_LOGS")));
            }
            finally
            {
                Directory.Delete(logPath, true);
            }
        }

        [Fact]
        public void Employee_LogsIn_AndGetsItsStores_AWrongPasswordIsRefused()
        {
            var manager = NewManager();
            Assert.False(manager.EmployeeLogin("ana.sousa@galvafen.example", "wrong"));
            // A refused login leaves no employee session, so the store list is null rather than
            // empty.
            Assert.Null(manager.GetEmployeeStores());

            Assert.True(manager.EmployeeLogin("ana.sousa@galvafen.example", "Balcao2024"));

            // The employee's stores are 1 and 3, in that order.
            Assert.Equal(new long[] { 1, 3 }, manager.GetEmployeeStores().Select(s => s.store.StoreID));
            // A password with characters a query reserves.
            ApiServer.ApiHost.State.Employees.Single().Password = "Balcao&2024+";
            // A new Manager carries no session from the earlier login. Success here shows that the
            // & and + in the changed password reach the server unaltered.
            Assert.True(NewManager().EmployeeLogin("ana.sousa@galvafen.example", "Balcao&2024+"));
        }

        [Fact]
        public void GetAxisOccupancy_GivesTheStoresHours()
        {
            var occupancy = NewManager().GetAxisOccupancy(1);

            // Store 1 reports only the seeded hours, ascending. The last one, hour 21, has
            // occupancy 44.
            Assert.Equal(new[] { 12, 13, 20, 21 }, occupancy.Select(o => o.Hour));
            Assert.Equal(44, occupancy.Last().Occupancy);
        }
    }
}
