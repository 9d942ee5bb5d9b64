/*
 * Drives the shell pages of the running app: terms, side menu, settings, about, web views and an
 * account's dashboard. Restart calls PerformCreate on a second MainActivity, which makes a new App
 * current as Android would on a fresh activity. It runs the given checks on that app and waits for
 * its start page, then destroys it and makes the fixture's app, activity and navigation current
 * again. Settings tests rewrite and reload the managed configuration file through Manage, and
 * restore the file and the changed Config values in finally. Tests that leave the start page
 * return the menu to it, so later tests in the collection find it again.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using ElvaTo.About;
using ElvaTo.Accounts.Accounts;
using ElvaTo.ApplicationMenu;
using ElvaTo.BrareTro.MainPage;
using ElvaTo.Browsing.Page;
using ElvaTo.Configuration;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.Core.Const;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Garlatia;
using ElvaTo.Helpers.Gestures;
using ElvaTo.Interfaces;
using ElvaTo.Logging.Page;
using ElvaTo.MaintenanceBoard;
using ElvaTo.Pages.BrareTro;
using ElvaTo.WatchList.Page;
using Garlatia.Droid;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static ElvaTo.Resources.AppResources;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// The shell: terms, menu, settings, about, web pages and the account's dashboard.
    /// </summary>
    [Collection("App")]
    public class ShellTests
    {
        private readonly AppFixture _app;

        public ShellTests(AppFixture app)
        {
            _app = app;
        }

        private static MenuPageMultiservers Menu => Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers;

        /// <summary>
        /// Null when the page is not the menu or its detail is not a NavigationPage, so it can be
        /// polled while the app is still starting.
        /// </summary>
        private static Page Root(Page menu) => ((menu as MenuPageMultiservers)?.Detail as NavigationPage)?.RootPage;

        /// <summary>
        /// Starts the app again as Android does when it creates the activity anew, runs the checks
        /// on it and waits for its start (login of the default account, start page); then the
        /// first app and its activity are current again.
        /// </summary>
        private async Task Restart(Func<App, Task> checks)
        {
            // PerformCreate replaces Application.Current, so the fixture's app is kept to be put
            // back.
            var first = Xamarin.Forms.Application.Current;
            // An ActionMain intent, as the launcher sends.
            var activity = new MainActivity { Intent = new Intent(Intent.ActionMain) };
            try
            {
                await OnMain(() => activity.PerformCreate(null));
                var app = (App)Xamarin.Forms.Application.Current;
                await checks(app);
                // The start is done once the root is the Garlatia page (an account logged in) or
                // the servers list.
                await WaitFor(() => Root(app.MainPage) is GarlatiaPage or ServersListPage, "started");
            }
            finally
            {
                // Destroys the second activity, resumes the fixture's and sets Application.Current
                // and App.Navigation back, so that later navigation reaches the first app's pages
                // again.
                await OnMain(() =>
                {
                    activity.PerformDestroy();
                    _app.Activity.PerformResume();
                    Xamarin.Forms.Application.Current = first;
                    App.Navigation = first.MainPage.Navigation;
                });
            }
        }

        [Fact]
        public async Task StartShowsTheTermsUntilAcceptedThenTheMenuAndTheStartPage()
        {
            // With no accepted terms content, the restarted app must show the terms first.
            await OnMain(() => Config.GCUAcceptedContent = null);
            await Restart(async app =>
            {
                var terms = Assert.IsType<GCUPage>(app.MainPage);
                var accept = terms.FindByName<Button>("acceptButton");
                // A click before scrolling to the end accepts nothing: the page stays the terms
                // page.
                await OnMain(() => accept.SendClicked());
                Assert.Contains("terms of use", terms.FindByName<MarkdownView>("mdView").Markdown);
                Assert.Same(terms, app.MainPage);

                // Accepted once scrolled to the end.
                await OnMain(() =>
                {
                    ((IScrollViewController)terms.FindByName<ScrollView>("mdView")).SetScrolledPosition(0, 1e6);
                    // After a scroll to 1e6 the button accepts; Config records the acceptance and
                    // the file GCU.md.
                    accept.SendClicked();
                });
                Assert.Equal((true, "GCU.md"), (Config.IsGCUAccepted, Config.GCUAcceptedFile));
                var menu = Assert.IsType<MenuPageMultiservers>(app.MainPage);
                // The pages of the flags that the account's server offers, and the account.
                var items = menu.MasterPage.MenuItems;
                // The menu lists the server's application pages, sorted, plus an item for the
                // account showing its alias and "operator@" with its host name.
                await WaitFor(() => items.Where(m => m.MenuType == MenuItemType.MultiserverApplicationPage).Select(m => m.AppPage).OrderBy(p => p)
                    .SequenceEqual(new[] { ApplicationPages.AlarmingInbox, ApplicationPages.Garlatia, ApplicationPages.Messages })
                    && items.Any(m => m.ServerId == _app.DefaultAccount.Id && m.Title.Value == "Plant" && m.Details.Value == "operator@" + _app.DefaultAccount.Hostname), "menu");
                await WaitFor(() => Root(menu) is GarlatiaPage, "start page");

                // The new main page's questions reach the platform.
                Task<bool> asked = null;
                // The question is asked through Messager after the main page was replaced, and the
                // answer given through the platform must come back true.
                await Answering(true, () => { asked = Messager.Question(QuestionConfirmLogout); return Task.CompletedTask; });
                await WaitFor(() => asked.IsCompleted, "answer");
                Assert.True(asked.Result);
            });
        }

        [Fact]
        public async Task WithoutAnActiveAccountTheStartOpensTheServersPage()
        {
            var account = _app.DefaultAccount;
            var password = Restrictions.DefaultAccountPass;
            var cell = await OnMain(() => Task.FromResult(new ServerCell { BindingContext = account }));
            // Logs the default account out through its server cell, as a user would.
            await OnMain(() => cell.LogoutCommand.Execute(null));
            await WaitFor(() => !account.IsActive, "logout");
            try
            {
                // With the account inactive and no preset password, the restarted app must land on
                // the servers list.
                Restrictions.DefaultAccountPass = null;
                await Restart(app => WaitFor(() => Root(app.MainPage) is ServersListPage, "servers page"));
            }
            finally
            {
                // Restores the password and connects the default account again, waiting until it
                // is active so that the other tests find it logged in.
                Restrictions.DefaultAccountPass = password;
                await OnMain(() => _app.Accounts.DefaultConnect());
                await WaitFor(() => account.IsActive, "login");
            }
        }

        /// <summary>
        /// Searches every section of the tab's TableView for the switch with that label; First
        /// throws if there is none.
        /// </summary>
        private static SvSwitchCell Switch(Page tab, string label) =>
            ((TableView)((ContentPage)tab).Content).Root.SelectMany(s => s).OfType<SvSwitchCell>().First(c => c.Label == label);

        /// <summary>
        /// Writes the managed configuration with these sections added and loads it, as a new start
        /// of the process would.
        /// </summary>
        private static void Manage(string file, string text, JObject sections)
        {
            // Merge adds the given sections to the original text or overrides them; an empty
            // JObject writes the original text back unchanged.
            var json = JObject.Parse(text);
            json.Merge(sections);
            File.WriteAllText(file, json.ToString());
            // Resetting the private "loaded" flag makes LoadManagedConfiguration read the file
            // again.
            typeof(Restrictions).GetField("loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            Restrictions.LoadManagedConfiguration();
        }

        [Fact]
        public async Task SettingsAreKeptAfterARestartAndLockedOnesCannotBeChanged()
        {
            // The original values, which the finally block puts back.
            var (muted, maintenance, distance) = (Config.MuteAlarmNotifications, Config.MaintenanceMode, Config.TrackingMinimumDistance);
            AdvancedSettingsPage settings = null;
            await OnMain(() => Menu.Detail.Navigation.PushAsync(settings = new AdvancedSettingsPage()));
            // The four tabs, named by class with "SettingsPage" removed.
            Assert.Equal(new[] { "General", "Messaging", "GeoTag", "Notification" }, settings.Children.Select(c => c.GetType().Name.Replace("SettingsPage", "")));
            await OnMain(() =>
            {
                Switch(settings.Children[0], LabelMaintenanceMode).On = !maintenance;
                Switch(settings.Children[3], LabelMuteAlarmNotifications).On = !muted;
            });
            // A new settings page and Config in the restarted app both show the toggled values, so
            // the changes were saved.
            await Restart(app => OnMain(() => Assert.Equal((!muted, !maintenance, !muted),
                (Switch(new NotificationSettingsPage(), LabelMuteAlarmNotifications).On, Config.MaintenanceMode, Config.MuteAlarmNotifications))));

            var file = RestrictionsManager.SettingsFile;
            // The original settings text, which Manage restores in the finally block.
            var text = File.ReadAllText(file);
            try
            {
                // A minimum distance chosen as 230 (kept as 2.3) shows as 230 again.
                Config.TrackingMinimumDistance = 230 / 100.0d;
                await OnMain(() => Menu.Detail.Navigation.PushAsync(settings = new AdvancedSettingsPage()));
                // The picker shows 230 for the stored 2.3.
                await OnMain(() => Assert.Equal(230, ((TableView)((ContentPage)settings.Children[2]).Content).Root
                    .SelectMany(s => s).OfType<SvPickerCell<int>>().Single(c => c.Label == LabelTrackingMinimumDistance).SelectedItem));
                // The policy locks the maintenance switch and presets mute to its current value
                // with the mute switch locked.
                Manage(file, text, JObject.Parse("{General: {MaintenanceModeEnabled: false}, Alarms: {MuteAlarmNotifications: " + (muted ? "true" : "false") + ", MuteAlarmNotificationsEnabled: false}}"));
                var general = await OnMain(() => Task.FromResult(new GeneralSettingsPage()));
                await OnMain(() => Menu.Detail.Navigation.PushAsync(general));
                await OnMain(() =>
                {
                    var locked = Switch(general, LabelMaintenanceMode);
                    // Setting a locked switch leaves Config.MaintenanceMode at the value toggled
                    // earlier.
                    locked.On = maintenance;
                    Assert.Equal((false, !maintenance), (locked.IsEnabled, Config.MaintenanceMode));
                    var preset = Switch(new NotificationSettingsPage(), LabelMuteAlarmNotifications);
                    // The preset switch is disabled and shows the policy's value, which Config
                    // also holds.
                    Assert.Equal((false, muted, muted), (preset.IsEnabled, preset.On, Config.MuteAlarmNotifications));
                });
            }
            finally
            {
                // Pops the pushed pages, reloads the original file and puts the three values back.
                await OnMain(() => Menu.Detail.Navigation.PopToRootAsync());
                Manage(file, text, new JObject());
                Config.MaintenanceMode = maintenance;
                Config.MuteAlarmNotifications = muted;
                Config.TrackingMinimumDistance = distance;
            }
        }

        [Fact]
        public async Task AboutShowsTheVersionTermsAndNoticesAndSharesTheLogArchive()
        {
            var about = await OnMain(() => Task.FromResult(new AboutPage()));
            var nav = await OnMain(() => Task.FromResult(new NavigationPage(about)));
            var list = about.FindByName<ListView>("itemListView");
            // The about list's four items, in this order.
            Assert.Equal(new[] { MenuGCU, MenuThirdParty, MenuPrivacyPolicy, MenuTroubleshooting }, list.ItemsSource);
            // A label shows the version text, which must be longer than one character.
            Assert.Contains(((StackLayout)about.Content).Children.OfType<Label>(), l => l.Text == Config.VersionText && l.Text.Length > 1);
            // Builds a cell from the list's template for one item and taps its frame, as a touch
            // on the list would.
            Task Tap(string item) => OnMain(() =>
            {
                var cell = (ContextActionsCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                ((TouchSupportFrame)cell.View).OnTapped();
            });

            await Tap(MenuThirdParty);
            await WaitFor(() => nav.CurrentPage is MarkdownPage, "notices");
            var notices = ((MarkdownPage)nav.CurrentPage).Markdown;
            Assert.Contains("## **Json.NET [Newtonsoft.Json]**", notices);
            Assert.Contains("Licensed under the Apache-2.0", notices);
            await Tap(MenuGCU);
            await WaitFor(() => nav.CurrentPage is GCUPage, "terms");
            // The terms page marks the terms as accepted, because the fixture's start accepted
            // them.
            Assert.True(nav.CurrentPage.FindByName<Label>("acceptedLabel").IsVisible);

            var logs = Path.Combine(Android.App.Application.Context.ExternalCacheDir.AbsolutePath, "Logs");
            // Old archives are deleted so that the single archive found below is the one this tap
            // wrote.
            foreach (var old in Directory.GetFiles(logs, "*.zip"))
                File.Delete(old);
            // Troubleshooting asks a question; answering yes writes a zip that must hold
            // current.txt.
            await Answering(true, () => Tap(MenuTroubleshooting));
            await WaitFor(() => Directory.GetFiles(logs, "*.zip").Any(), "log archive");
            using var zip = ZipFile.OpenRead(Directory.GetFiles(logs, "*.zip").Single());
            Assert.Contains(zip.Entries, e => e.Name == "current.txt");
        }

        /// <summary>
        /// The page the web view shows: its source fetched with the source's headers.
        /// </summary>
        private static async Task<string> Shown(WebContentView view)
        {
            var web = ((Grid)view.Content).Children.OfType<SvWebView>().Single();
            // The web view gets a URL source only once the page loads; until then there is nothing
            // to fetch.
            await WaitFor(() => web.Source is SvUrlWebViewSource, "web source");
            var source = (SvUrlWebViewSource)web.Source;
            // Accepts every server certificate so that the fetch reaches the fixture's self-signed
            // server.
            using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true });
            var request = new HttpRequestMessage(HttpMethod.Get, source.Url);
            foreach (var header in source.Headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            // EnsureSuccessStatusCode throws on a non-success status, so a refused authorization
            // fails the test.
            return await (await http.SendAsync(request)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task WebPagesShowTheServersMainPageMimicAndSymbolWithTheAccountsAuthorization()
        {
            var account = _app.DefaultAccount;
            var tabs = await OnMain(() => Task.FromResult(new BrareTroMainPage()));
            // The main page has one tab per account, titled with its alias.
            var main = (WebContentView)((BrareTroPage)tabs.Children.Single(p => p.Title == account.Alias)).Content;
            // This head's client does not load its tabs by itself.
            Assert.Null(((Grid)main.Content).Children.OfType<SvWebView>().Single().Source);
            // LoadBrareTro sets the web view's source, so that Shown can fetch it.
            await OnMain(() => main.LoadBrareTro());
            Assert.Contains("<h1>Main</h1>", await Shown(main));

            // Builds a page for a single action, with its parameter in a case-insensitive
            // dictionary and the branch "Plant/Line1", and fetches what it shows.
            async Task<string> Action(ActionTypes type, string key, string name) => await Shown(await OnMain(() => Task.FromResult((WebContentView)new BrareTroPage(type,
                new CaseInsensitiveDictionary<string> { [key] = name }, "Plant/Line1", account).Content)));
            var mimic = await Action(ActionTypes.ShowMimic, "Mimic", "Overview");
            Assert.Contains("<h1>Mimic Overview</h1>", mimic);
            // The mimic lists the Line1 variable and nothing from Line2, so the branch limits it.
            Assert.Contains("Plant.Line1.Temperature", mimic);
            Assert.DoesNotContain("Plant.Line2", mimic);
            Assert.Contains("<h1>Symbol Pump</h1>", await Action(ActionTypes.ShowSymbol, "symbol", "Pump"));
        }

        [Fact]
        public async Task TheAccountsDashboardShowsItsConnectionAndTrendsAndItsTilesOpenPages()
        {
            var account = _app.DefaultAccount;
            const string trend = "Plant.Line1.Temperature";
            // A trend for the account, so that the dashboard has trends to show; it is removed in
            // finally.
            var trends = Kernel.Get<ITrendStorage>(true);
            await trends.Add(account.Id, trend);
            try
            {
                // The user taps the account in the side menu.
                await OnMain(() =>
                {
                    var list = Menu.MasterPage.FindByName<ListView>("itemListView");
                    var items = (System.Collections.IList)list.ItemsSource;
                    // Taps the account's row through NotifyRowTapped with its index in the menu's
                    // items.
                    list.NotifyRowTapped(items.IndexOf(items.OfType<ApplicationMenuViewModel>().First(m => m.ServerId == account.Id)), null);
                });
                // Waits until the dashboard is the root and has finished loading.
                await WaitFor(() => Root(Menu) is MaintenanceDashboardPage page && !((MaintenanceDashboardViewModel)page.BindingContext).IsLoading.Value, "dashboard");
                var nav = (NavigationPage)Menu.Detail;
                var vm = (MaintenanceDashboardViewModel)nav.RootPage.BindingContext;
                // The dashboard shows the alias, a connected state with the check-status label,
                // and the trend added above.
                Assert.Equal((account.Alias, true, ButtonCheckStatus, true), (vm.Header.Value, vm.Connected.Value, vm.ConnectLabel.Value, vm.AnyTrends.Value));
                Assert.Contains(trend, vm.TrendModel.Variables);

                // Each tile must push its page; popping returns to the dashboard before the next
                // tile is tapped.
                foreach (var (tile, page) in new[] { (TitleBrowsing, typeof(BrowsingTabbedPage)), (TitleWatchList, typeof(WatchListPage)), (TitleLogViewer, typeof(LogListPage)) })
                {
                    await OnMain(() => vm.ItemCollection.Single(t => t.Description.Value == tile).Tapped.Execute(null));
                    await WaitFor(() => nav.CurrentPage.GetType() == page, tile);
                    await OnMain(() => nav.PopAsync());
                }
            }
            finally
            {
                await trends.Remove(account.Id, trend);
                // Removes the trend and opens the start page again for the later tests.
                await OnMain(() => Menu.OpenStartPage(null));
            }
        }
    }
}
