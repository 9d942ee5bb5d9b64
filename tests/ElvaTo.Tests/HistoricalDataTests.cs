/*
 * Drives the log viewer and the trend page against the fixture's server. Each test writes
 * variables through the fixture, then uses WaitFor to poll until the views show the recorded
 * history or the live change. Action sheets raised by toolbar items are answered through
 * MessagingCenter by Choose, which afterwards leaves a handler that cancels every later sheet. The
 * tests share the fixture's default account and server, so anything they change there, such as the
 * list's event filter and the trend storage entries, is put back before the test ends.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.ApplicationMenu;
using ElvaTo.CustomControls.Filter;
using ElvaTo.Interfaces;
using ElvaTo.Logging.Const;
using ElvaTo.Logging.Page;
using ElvaTo.Logging.View;
using ElvaTo.Resources;
using ElvaTo.Trend;
using ElvaTo.Trend.Page;
using ElvaTo.WebServices.HistoricalData;
using Net.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// The log viewer and trends, from what the server recorded.
    /// </summary>
    [Collection("App")]
    public class HistoricalDataTests
    {
        private readonly AppFixture _app;

        public HistoricalDataTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Taps a toolbar item of the page and picks an option of the action sheet it shows.
        /// </summary>
        private static async Task Choose(Page page, string item, string option)
        {
            // Set by the handler, so the wait below only ends once the sheet was actually raised
            // and answered.
            var shown = false;
            // Removes whatever handler is registered under typeof(Forms), so this one alone
            // answers the sheet.
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (p, a) => { shown = true; a.SetResult(option); });
            try
            {
                // Taps the first toolbar item with that text; First throws if the page has none.
                await OnMain(() => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == item)).Activate());
                await WaitFor(() => shown, item);
            }
            finally
            {
                // Runs even on a timeout and puts back a handler that answers every sheet with its
                // Cancel option, so later sheets are dismissed rather than left waiting.
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (p, a) => a.SetResult(a.Cancel));
            }
        }

        private Task Write(string variable, object value) => _app.Write(variable, value);

        [Fact]
        public async Task LogViewerShowsTheEntriesOfTheChosenListTimeFrameAndFilter()
        {
            var account = _app.DefaultAccount;
            // The page's content view is set asynchronously after construction, hence the wait for
            // it below.
            var page = await OnMain(() => Task.FromResult((LogListPage)Activator.CreateInstance(typeof(LogListPage), account)));
            // Wrapped in a navigation page and shown modally so the toolbar works and the filter
            // page can be pushed; nav is kept to check which page is current.
            var nav = await OnMain(async () =>
            {
                var n = new SvNavigationPage(page);
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(n);
                return n;
            });
            await WaitFor(() => page.Content is LogListContentView, "log page");
            var model = ((LogListContentView)page.Content).ViewModel;
            Assert.Equal("AlarmHistory", page.Title);
            // After the first poll, with the default time frame, the seeded "Pump 1 fault" entries
            // are not listed; the six-hour frame then shows both of them.
            await WaitFor(() => !model.HeaderViewModel.IsLoading.Value, "first poll");
            Assert.DoesNotContain(model.CellsViewModels, c => c.Identifier == "Pump 1 fault");

            await Choose(page, AppResources.ButtonTime, AppResources.EnumTimeFilterHours6);
            await WaitFor(() => model.CellsViewModels.Count(c => c.Identifier == "Pump 1 fault") == 2, "seeded alarm history");
            Assert.Contains(model.CellsViewModels, c => c.Identifier == "Low pressure on line 2" && c.EventCode == LogSupportedEventCode.AlarmOffNotAck);

            // Switching the list to "Operations" replaces the content view, so the view model is
            // read again once the title changes.
            await Choose(page, AppResources.ButtonChange, "Operations");
            await WaitFor(() => page.Title == "Operations", "the other list");
            model = ((LogListContentView)page.Content).ViewModel;
            // Entries are counted only if they are no older than one second before this point, so
            // the seeded history and earlier runs cannot satisfy the checks.
            var since = DateTime.Now.AddSeconds(-1);
            bool Logged(LogSupportedEventCode code) => model.CellsViewModels.Any(c => c.Identifier == "Pump 1 running" && c.EventCode == code && c.TimeStamp.Value >= since);
            await Write("Plant.Line1.Pump1Run", 0);
            await WaitFor(() => Logged(LogSupportedEventCode.BitChangeTo0), "a new bit change");

            // The filter is shared state on the server side of the test, so its event codes are
            // saved here and restored by parsing them back at the end.
            var codes = model.Subscription.Filter.EventCodes.ToList();
            await OnMain(() => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == AppResources.ButtonFilter)).Activate());
            await WaitFor(() => nav.CurrentPage is SvEventFilterPage, "filter page");
            // Unticks BitChangeTo0 on the filter page and pops it, returning to the list with the
            // narrower filter.
            await OnMain(async () =>
            {
                ((SvEventFilterViewModel)nav.CurrentPage.BindingContext).Events.First(e => (LogSupportedEventCode)e.EventCode == LogSupportedEventCode.BitChangeTo0).Selected.Value = false;
                await nav.PopAsync();
            });
            await Write("Plant.Line1.Pump1Run", 1);
            await WaitFor(() => Logged(LogSupportedEventCode.BitChangeTo1), "the other bit change");
            // The BitChangeTo0 entry seen earlier must now be gone, proving the list was reloaded
            // with the changed filter.
            Assert.False(Logged(LogSupportedEventCode.BitChangeTo0));

            model.Subscription.Filter.InitEventCodes(codes.Select(Enum.Parse<LogSupportedEventCode>));
            await OnMain(() => page.Dispose());
            await OnMain(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync());
        }

        [Fact]
        public async Task TrendShowsHistoryAndLivePointsOfTheStoredVariables()
        {
            const string pressure = "Plant.Line2.Pressure", temperature = "Plant.Line1.Temperature";
            var account = _app.DefaultAccount;
            // Stored variables are what the trend opens; Add returns true when the name is added.
            var storage = Kernel.Get<ITrendStorage>(false);
            Assert.True(await storage.Add(account.Id, pressure));
            // Opened as the dashboard opens it: a plot model of the stored variables.
            var names = (await storage.Get(account.Id)).Select(v => v.Name).ToList();
            // Built on the main thread like the other UI objects, then initialised with the stored
            // names.
            var plot = await OnMain(() => Task.FromResult(new TrendPlotModel(true)));
            await OnMain(() => plot.Initialize(account, names));
            var page = await OnMain(() => Task.FromResult(new TrendContentPage(plot)));
            // Returns null when no curve has that name, which History treats as not yet loaded.
            CurveViewModel Curve(string name) => plot.TrendCollection.FirstOrDefault(c => c.Name.Value == name);
            // Compares the first distinct Y values of the history series in order; for points 2.1,
            // 2.1, 2.4 and values (2.1, 2.4), Distinct gives 2.1, 2.4 and the check passes.
            bool History(string name, params double[] values) => Curve(name)?.LineSeries.Points.Select(p => p.Y).Distinct().Take(values.Length).SequenceEqual(values) == true;

            await Choose(page, AppResources.ButtonTime, AppResources.EnumTimeFilterHours6);
            await WaitFor(() => History(pressure, 2.1, 2.4), "history");

            // A written value appears in the real-time series, not the history series.
            await Write(pressure, 3.3);
            await WaitFor(() => Curve(pressure).RealTimeLineSeries.Points.Any(p => p.Y == 3.3), "live point");
            // Puts back 2.4, the last history value the later check and other tests expect.
            await Write(pressure, 2.4);

            // A second stored variable needs the plot to be initialised again and the time frame
            // chosen again before both histories are loaded.
            Assert.True(await storage.Add(account.Id, temperature));
            names = (await storage.Get(account.Id)).Select(v => v.Name).ToList();
            await OnMain(() => plot.Initialize(account, names));
            await Choose(page, AppResources.ButtonTime, AppResources.EnumTimeFilterHours6);
            await WaitFor(() => History(temperature, 19.0, 20.2, 21.5) && History(pressure, 2.1, 2.4), "second curve");
            // Removes both names, leaving the storage as the test found it.
            Assert.True(await storage.Remove(account.Id, names));
            await OnMain(() => page.Dispose());
        }

        [Fact]
        public async Task LogsResubscribeWhenTheServerForgetsThemAndTrendsDropUnknownVariables()
        {
            var account = _app.DefaultAccount;
            var page = await OnMain(() => Task.FromResult((LogListPage)Activator.CreateInstance(typeof(LogListPage), account)));
            await WaitFor(() => page.Content is LogListContentView, "log page");
            var model = ((LogListContentView)page.Content).ViewModel;
            await WaitFor(() => !model.HeaderViewModel.IsLoading.Value, "first poll");
            var since = DateTime.Now.AddSeconds(-1);
            // Cancels the page's subscription directly on the server through a separate client, so
            // the page's next poll uses an id the server no longer knows.
            Assert.True(await new HistoricalDataWebClient(account.Authenticator, account.RegistryService).UnSubscribe(model.Subscription.SubscriptionId, default));
            await Write("Plant.Alarms.LowPressure", 1);
            await Write("Plant.Alarms.LowPressure", 0);
            // An AlarmOnNotAck entry newer than since can only appear if the page subscribed again
            // after the server dropped its subscription.
            await WaitFor(() => model.CellsViewModels.Any(c => c.Identifier == "Low pressure on line 2" && c.EventCode == LogSupportedEventCode.AlarmOnNotAck && c.TimeStamp.Value >= since), "resubscribed");
            await OnMain(() => page.Dispose());

            var plot = await OnMain(() => Task.FromResult(new TrendPlotModel(true)));
            string unknown = null;
            // Records the name reported for a variable the server does not know.
            plot.OnUnknownVariable += (s, v) => unknown = v.VariableName;
            await OnMain(() => plot.Initialize(account, new[] { "Plant.Nothing", "Plant.Line2.Pressure" }));
            await WaitFor(() => unknown == "Plant.Nothing", "unknown variable");
            // The unknown name is dropped from the plot's variables and the known one is kept.
            Assert.Equal(new[] { "Plant.Line2.Pressure" }, plot.Variables);
            await OnMain(() => plot.Dispose());
        }
    }
}
