/*
 * Each test starts the app through AppHost and waits for a given page before asserting on what
 * AppHost recorded as shown. The first test collects errors raised through the static
 * ExceptionsHandler.ExceptionThrown event during start-up and checks that the splash filled the
 * store cache. The second test runs the app twice on one files directory. A login in the first run
 * must lead the second run straight to RootPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvaFen.Core;
using GalvaFen.Views;
using Xunit;

namespace GalvaFen.Tests
{
    /// <summary>
    /// The start: the phone creates MainActivity, the splash loads the stores and the news and then
    /// shows the landing page, or the app's root page when a login saved a card.
    /// </summary>
    public class StartTests : ServerTest
    {
        /// <summary>
        /// Credentials the second test logs in with; LoginWithEmail must return true for them, or
        /// that test fails before its second start.
        /// </summary>
        const string DemoEmail = "marta.ribeiro@example.com";
        const string DemoPassword = "Galva2024";

        [Fact]
        public void Start_NoSavedCard_SplashLoadsStoresAndNewsThenShowsTheLandingPage()
        {
            var failures = new List<Exception>();
            EventHandler<Exception> failed = (sender, e) => failures.Add(e);
            // ExceptionThrown is reached through the type, so it is shared by every test; the
            // handler is removed in finally so later tests do not add to this list.
            ExceptionsHandler.ExceptionThrown += failed;
            try
            {
                using (var app = AppHost.Start())
                {
                    app.WaitForPage<AuthenticationLandingPage>();

                    // Only entries of kind "page" are compared, in order, so the splash must come
                    // first and the landing page second, wrapped in a navigation page.
                    Assert.Equal(new[] { "SplashPage", "NavigationPage > AuthenticationLandingPage" },
                        app.Shown.Where(s => s.Kind == "page").Select(s => s.Text));
                    Assert.Empty(failures);
                    // The cache holds as many stores as the server's state, so the splash loaded
                    // every seeded store.
                    Assert.Equal(ApiServer.ApiHost.State.Stores.Count, ApplicationManager.Instance.GetStoreCacheCount());
                }
            }
            finally
            {
                ExceptionsHandler.ExceptionThrown -= failed;
            }
        }

        [Fact]
        public void Start_CardSavedByAnEarlierLogin_ShowsTheRootPage()
        {
            string filesDir;
            using (var first = AppHost.Start())
            {
                first.WaitForPage<AuthenticationLandingPage>();
                Assert.True(ApplicationManager.Instance.LoyaltyManager.LoginWithEmail(DemoEmail, DemoPassword));
                // FilesDir is read before the host is disposed, so the second start can reuse the
                // storage the login wrote to.
                filesDir = first.FilesDir;
            }

            using (var app = AppHost.Start(filesDir: filesDir))
            {
                app.WaitForPage<RootPage>();

                // The landing page must never appear, not even briefly before RootPage.
                Assert.DoesNotContain(app.Shown, s => s.Item is AuthenticationLandingPage);
            }
        }
    }
}
