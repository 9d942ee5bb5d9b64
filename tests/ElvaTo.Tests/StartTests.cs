/*
 * Tests the app's start from inside the running app process, and its boot from a separate launched
 * process. The first test checks the default account, the flyout menu's entries and the navigation
 * they open, then the five background services. The second starts a new process twice, with the
 * alarm-on-boot preference off and then on, and reads which services it prints. Both tests share
 * one AppFixture through the "App" collection, so they run against one app instance. WaitFor and
 * OnMain come from that fixture.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ElvaTo.ApplicationMenu;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.About;
using ElvaTo.Accounts.Accounts;
using ElvaTo.Accounts.EditAccount;
using ElvaTo.Configuration;
using ElvaTo.Lib.Droid.Helpers;
using Garlatia.Droid;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// The app's start, and its start at boot.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Asks the activity manager for at most 100 running services and compares each Android
        /// class name with the CLR full name of T, so a service beyond the first 100 is not seen.
        /// </summary>
        private static bool IsRunning<T>() =>
            ((ActivityManager)Application.Context.GetSystemService(Context.ActivityService))
                .GetRunningServices(100).Any(s => s.Service.ClassName == typeof(T).FullName);

        /// <summary>
        /// Null whenever the main page is not a MenuPageMultiservers or its detail is not a
        /// NavigationPage, so conditions written with "Detail?." stay false instead of throwing.
        /// </summary>
        private static Xamarin.Forms.NavigationPage Detail => (Menu?.Parent as MenuPageMultiservers)?.Detail as Xamarin.Forms.NavigationPage;

        private static MenuContentPage Menu => (Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers)?.Flyout as MenuContentPage;

        [Fact]
        public async Task StartShowsTheMenuConnectsTheDefaultAccountAndRunsTheServices()
        {
            Assert.True(_app.DefaultAccount.IsActive);
            // The menu must exist before the next condition, which dereferences Menu without a
            // null check.
            await WaitFor(() => Menu?.MenuItems.Any(m => m.AppPage == ApplicationPages.AlarmingInbox) == true, "menu");
            // The head's pages, the account's dashboard row, then the settings part; each settings entry opens its page.
            await WaitFor(() => Menu.MenuItems.Select(m => m.AppPage).SequenceEqual(new[] { ApplicationPages.AlarmingInbox, ApplicationPages.Garlatia,
                ApplicationPages.Messages, ApplicationPages.Dashboard, ApplicationPages.Servers, ApplicationPages.Configuration, ApplicationPages.About }), "menu entries");
            try
            {
                // Single throws if an entry is missing or appears twice, and the row index comes
                // from the entry's place in MenuItems.
                foreach (var (page, type) in new[] { (ApplicationPages.Servers, typeof(ServersListPage)), (ApplicationPages.Configuration, typeof(AdvancedSettingsPage)), (ApplicationPages.About, typeof(AboutPage)) })
                {
                    await OnMain(() =>
                    {
                        var list = (Xamarin.Forms.ListView)Menu.FindByName("itemListView");
                        // Raises the list's row tap for that index with no cell, as a user's tap
                        // would.
                        list.NotifyRowTapped(Menu.MenuItems.IndexOf(Menu.MenuItems.Single(m => m.AppPage == page)), null);
                    });
                    // Compares the exact type, so a subclass of the expected page would not match.
                    await WaitFor(() => Detail?.RootPage?.GetType() == type, type.Name);
                }

                // The servers page's "+" opens a new account's editing page.
                await OnMain(() => ((MenuPageMultiservers)Menu.Parent).OpenPage(ApplicationPages.Servers, null));
                await WaitFor(() => Detail.RootPage is ServersListPage, "servers page");
                await OnMain(() => ((Xamarin.Forms.IMenuItemController)Detail.RootPage.ToolbarItems.Single(t => t.AutomationId == "ToolbarItem_AddServer")).Activate());
                await WaitFor(() => Detail.CurrentPage is ServerEditingPage, "editing page");
                // Back closes the pushed page at the first press.
                var below = Detail.Navigation.NavigationStack[Detail.Navigation.NavigationStack.Count - 2];
                // SendBackButtonPressed returns true when the press was handled, and wrapping it
                // in a task lets OnMain hand that value back.
                Assert.True(await OnMain(() => Task.FromResult(Xamarin.Forms.Application.Current.MainPage.SendBackButtonPressed())));
                await WaitFor(() => Detail.CurrentPage == below, "the page below");
            }
            finally
            {
                // Runs even when an assertion fails, so the next test in the collection starts
                // from the start page.
                await OnMain(() => ((MenuPageMultiservers)Menu.Parent).OpenStartPage(null));
            }
            await WaitFor(() => IsRunning<MessagingBackgroundServiceWrapper>() && IsRunning<MessagingDataUploadServiceWrapper>()
                && IsRunning<MessagingDataBackgroundServiceWrapper>() && IsRunning<AlarmingBackgroundServiceWrapper>()
                && IsRunning<TrackingForegroundServiceWrapper>(), "services");
        }

        [Fact]
        public async Task BootStartsTheMessagingServicesAndTheAlarmServiceOnlyWhenAskedTo()
        {
            // The false pass checks that the alarm service stays off; the true pass checks that it
            // starts.
            foreach (var onBoot in new[] { false, true })
            {
                // A phone's boot: a new process where no activity runs, with the app's preferences
                // kept from before, booted by the launcher against this process's server stand-in.
                var home = Directory.CreateTempSubdirectory("elvato-boot").FullName;
                // One line holding the setting's name, a tab, and the bool's text ("False" or
                // "True").
                File.WriteAllText(Path.Combine(home, "preferences.txt"), $"{SettingNames.AlarmNotificationsOnBoot}\t{onBoot}");
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
                foreach (var arg in new[] { Path.Combine(System.AppContext.BaseDirectory, "Launcher.dll"), "--boot", Path.Combine(_app.Home, "settings.json") })
                    start.ArgumentList.Add(arg);
                // A fresh temporary home per pass, so each boot reads only the preference written
                // above.
                start.Environment["ELVATO_HOME"] = home;
                start.Environment["HOME"] = Path.Combine(home, "files");
                // The output handler runs on another thread while the test reads, hence a
                // concurrent queue.
                var output = new ConcurrentQueue<string>();
                using var boot = Process.Start(start);
                // e.Data is null when the stream ends, and is stored as an empty line.
                boot.OutputDataReceived += (s, e) => output.Enqueue(e.Data ?? "");
                boot.BeginOutputReadLine();
                try
                {
                    bool Printed(string text) => output.Any(line => line.Contains(text));
                    // Tracking starts last, after the alarm service's turn.
                    await WaitFor(() => Printed(typeof(TrackingForegroundServiceWrapper).FullName), "tracking started at boot");
                    Assert.True(Printed("Type=" + typeof(MessagingBackgroundServiceWrapper).FullName));
                    Assert.True(Printed("Type=" + typeof(MessagingDataUploadServiceWrapper).FullName));
                    Assert.True(Printed("Type=" + typeof(MessagingDataBackgroundServiceWrapper).FullName));
                    Assert.Equal(onBoot, Printed("Type=" + typeof(AlarmingBackgroundServiceWrapper).FullName));
                }
                finally
                {
                    // Kills the whole process tree even on failure; a failure in the first pass
                    // skips the second.
                    boot.Kill(true);
                }
            }
        }
    }
}
