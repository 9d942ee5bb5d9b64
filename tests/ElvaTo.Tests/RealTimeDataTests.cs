/*
 * Builds the app's real browsing, watch list and variable details pages and view models against
 * the fixture server's "Plant" account. It drives them on the main thread with OnMain and polls
 * with WaitFor until live values arrive. Pages opened through Open are recorded, and each change a
 * test makes to server values, bookmarks or accounts is recorded as an undo action. xUnit calls
 * DisposeAsync after every test through IAsyncLifetime: it first disposes every page on the
 * recorded navigation stacks, then runs the undo actions in the order they were added. The helpers
 * Tap, Details, WatchList and AlertsOf wrap the recurring steps: tapping a browsing cell, opening
 * a variable's details, opening the watch list and capturing the alerts an action raises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Accounts.EditAccount;
using ElvaTo.Browsing.Dependencies;
using ElvaTo.Browsing.Page;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.Core.Const;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.VariableDetails.Page;
using ElvaTo.VariableDetails.ViewModel;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.Page;
using ElvaTo.WatchList.ViewModel;
using Net.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// Real-time data: browsing, the watch list, a variable's details and its write commands.
    /// </summary>
    [Collection("App")]
    public class RealTimeDataTests : IAsyncLifetime
    {
        private readonly AppFixture _app;
        /// <summary>
        /// Every NavigationPage the test made; at the end the whole stack of each is disposed, not
        /// just its root.
        /// </summary>
        private readonly List<NavigationPage> _opened = new List<NavigationPage>();
        /// <summary>
        /// Actions that put back server values, bookmarks and accounts; DisposeAsync awaits them
        /// one by one on the main thread.
        /// </summary>
        private readonly List<Func<Task>> _undo = new List<Func<Task>>();

        public RealTimeDataTests(AppFixture app)
        {
            _app = app;
        }

        private static IBookmarkStorage Bookmarks => Kernel.Get<IBookmarkStorage>(true);
        /// <summary>
        /// The fixture's default account, whose server holds the Plant and Utilities branches.
        /// </summary>
        private TaldaTec Plant => _app.DefaultAccount;

        /// <summary>
        /// Nothing needs setting up per test; only DisposeAsync does work.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Closes the pages the test opened, as the menu does, then undoes what the test changed.
        /// </summary>
        public async Task DisposeAsync()
        {
            // Disposal runs before any undo write, and covers every page pushed onto each stack,
            // including detail pages opened by taps.
            await OnMain(() =>
            {
                foreach (var page in _opened.SelectMany(n => n.Navigation.NavigationStack).OfType<IDisposable>())
                    page.Dispose();
            });
            foreach (var undo in _undo)
                await OnMain(undo);
        }

        /// <summary>
        /// Writes a value with the app's write command; Restore writes it back when the test ends.
        /// </summary>
        private Task Write(string name, string value) => new VariableCommander(Plant, name).Write(value, CancellationToken.None);

        /// <summary>
        /// Tests call this before writing, so the old value comes back even if the test fails after
        /// the write.
        /// </summary>
        private void Restore(string name, string value) => _undo.Add(() => Write(name, value));

        /// <summary>
        /// Wraps a page in a NavigationPage so that taps on it can push new pages, and records it
        /// for disposal.
        /// </summary>
        private NavigationPage Open(Page page)
        {
            var nav = new NavigationPage(page);
            _opened.Add(nav);
            return nav;
        }

        /// <summary>
        /// Taps the cell with that title and waits for the page it opens to load.
        /// </summary>
        private static async Task<T> Tap<T>(NavigationPage nav, BrowsingTabbedPage page, string title, Func<T, bool> loaded) where T : Page
        {
            // Fires the cell view model's OnTapped directly with a null sender, then waits until
            // the navigation's current page is a T other than the page tapped from and the loaded
            // check holds; for example, tapping "Line1" waits for a new BrowsingTabbedPage whose
            // cells have arrived.
            await OnMain(() => page.ViewModel.CellsViewModels.First(c => c.Title.Value == title).OnTapped(null, EventArgs.Empty));
            await WaitFor(() => nav.CurrentPage is T p && p != page && loaded(p), title);
            return (T)nav.CurrentPage;
        }

        /// <summary>
        /// A variable's details page as browsing opens it, once its first value is shown.
        /// </summary>
        private async Task<VariableViewModel> Details(string name, VariableTypes type)
        {
            // The page is built on the main thread, recorded, then initialized; a non-default
            // UpdateTime shows that the first value has been read from the server.
            var page = await OnMain(() => Task.FromResult(new VariableDetailsPage(new VariableViewModel(new VariableDetailsProvider(Plant, name, type)))));
            Open(page);
            await OnMain(() => page.InitializeAsync());
            var model = (VariableViewModel)page.ViewModel;
            await WaitFor(() => model.UpdateTime.Value != default, name);
            return model;
        }

        /// <summary>
        /// The watch list as the menu opens it, a tab per account.
        /// </summary>
        private async Task<(WatchListCollectionViewModel, NavigationPage)> WatchList(params TaldaTec[] accounts)
        {
            // One WatchListViewModel per account, each with its own BookmarksProvider;
            // InitializeAsync receives the navigation so that tapping a cell can push its details
            // page.
            var model = new WatchListCollectionViewModel(accounts.Select(a => new WatchListViewModel(new BookmarksProvider(a))).ToList());
            var nav = Open(await OnMain(() => Task.FromResult(new WatchListPage(model))));
            await OnMain(() => model.InitializeAsync(nav.Navigation));
            return (model, nav);
        }

        /// <summary>
        /// The texts of the alerts the app shows after the action, once there is one.
        /// </summary>
        private static async Task<List<string>> AlertsOf(Action action)
        {
            var alerts = new List<string>();
            // A fresh object as the subscriber, so that Unsubscribe removes only this listener.
            var listener = new object();
            // Records the message of every page alert sent through MessagingCenter while the
            // action runs.
            MessagingCenter.Subscribe<Page, AlertArguments>(listener, Page.AlertSignalName, (p, a) => alerts.Add(a.Message));
            try
            {
                await OnMain(action);
                // Waits only for the first alert; the returned list may hold more than one.
                await WaitFor(() => alerts.Count > 0, "alert");
            }
            finally
            {
                // Unsubscribes even if no alert comes and the wait fails, so no listener outlives
                // the test.
                MessagingCenter.Unsubscribe<Page, AlertArguments>(listener, Page.AlertSignalName);
            }
            return alerts;
        }

        [Fact]
        public async Task BrowsingListsBranchesPagesThroughABranchAndOpensAVariable()
        {
            var root = await OnMain(() => Task.FromResult(new BrowsingTabbedPage(Plant)));
            var nav = Open(root);
            await WaitFor(() => root.ViewModel.CellsViewModels.Count > 0, "root");
            // The root lists the account's two top branches.
            Assert.Equal(new[] { "Plant", "Utilities" }, root.ViewModel.CellsViewModels.Select(c => c.Title.Value));

            // Each tap waits for the next branch's cells to load before the next tap.
            var plant = await Tap<BrowsingTabbedPage>(nav, root, "Plant", p => p.ViewModel.CellsViewModels.Count > 0);
            var line1 = await Tap<BrowsingTabbedPage>(nav, plant, "Line1", p => p.ViewModel.CellsViewModels.Count > 0);
            // Five variables come in pages of three, sorted by label.
            Assert.Equal(new[] { "Plant.Line1.Setpoint", "Plant.Line1.Status", "Plant.Line1.Temperature", "Plant.Line1.Operator", "Plant.Line1.Pump1Run" },
                line1.ViewModel.CellsViewModels.Select(c => c.Identifier));

            // The cell is picked by its title, here the variable's description, while its
            // identifier is Plant.Line1.Temperature.
            var details = await Tap<VariableDetailsPage>(nav, line1, "Line 1 temperature", p => p.ViewModel.VariableDescription.Value != null);
            Assert.Equal("Line 1 temperature", details.ViewModel.VariableDescription.Value);
            Assert.Equal(21.5, details.ViewModel.VariableValue.Value);
        }

        [Fact]
        public async Task WatchListShowsBookmarkedValuesLiveAndRemovesThem()
        {
            // Two variables bookmarked by selecting them in the browsing list.
            var branch = new List<string> { "Plant", "Line1" };
            // The same branch list is passed twice; FillBranch loads the cells, which the wait
            // below expects to number five.
            var list = await OnMain(() => Task.FromResult(new BrowsingListViewModel(branch, branch, new BrowsingProvider(Plant))));
            await list.FillBranch();
            await WaitFor(() => list.CellsViewModels.Count == 5, "browsing");
            await OnMain(() =>
            {
                // Selecting both cells and calling AddToFavorites bookmarks them in one step; the
                // next line removes both bookmarks again when the test ends.
                foreach (var cell in list.CellsViewModels.Where(c => c.Identifier is "Plant.Line1.Setpoint" or "Plant.Line1.Operator"))
                    cell.Selected.Value = true;
                return list.AddToFavorites();
            });
            _undo.Add(() => Bookmarks.Remove(Plant.Id, new[] { "Plant.Line1.Setpoint", "Plant.Line1.Operator" }));

            var (model, nav) = await WatchList(Plant);
            var cells = model.ViewModels.Single().Cells;
            WatchListCellViewModel Cell(string name) => cells.FirstOrDefault(c => c.Identifier == name);
            var (setpoint, op) = ("Plant.Line1.Setpoint", "Plant.Line1.Operator");
            // A register is shown with one decimal and its unit, "20.0 °C", and a text is shown as
            // it is.
            await WaitFor(() => Cell(setpoint)?.Value.Value == "20.0 °C" && Cell(op)?.Value.Value == "nobody", "live values");
            Assert.Equal("Line 1 setpoint", Cell(setpoint).Title.Value);

            Restore(setpoint, "20");
            // The write goes through VariableCommander, outside the watch list, so the cell's
            // change to "25.5 °C" proves that it updates live.
            await Write(setpoint, "25.5");
            await WaitFor(() => Cell(setpoint).Value.Value == "25.5 °C", "changed value");

            // Tapping a cell pushes the details page of that variable.
            await OnMain(() => Cell(op).TappedCommand.Execute(null));
            await WaitFor(() => nav.CurrentPage is VariableDetailsPage d && d.ViewModel.VariableName.Value == op, "details");

            // The user removes the setpoint through its cell's context action.
            await OnMain(() =>
            {
                // Builds a cell from the list's item template, as the ListView itself would, and
                // binds it to the setpoint's view model so that its single context action removes
                // that bookmark.
                var cell = (ViewCell)nav.RootPage.Descendants().OfType<ListView>().Single(l => l.ItemsSource == cells).ItemTemplate.CreateContent();
                cell.BindingContext = Cell(setpoint);
                ((IMenuItemController)cell.ContextActions.Single()).Activate();
            });
            // The setpoint's cell is gone and the operator's cell remains.
            Assert.Equal((null, true), (Cell(setpoint), Cell(op) != null));
            // The removal also reaches the bookmark storage, not just the list.
            Assert.DoesNotContain(setpoint, (await Bookmarks.GetFavorites(Plant.Id)).Select(b => b.Name));
            // The remaining cell still gets its own changes.
            Restore(op, "nobody");
            // Operator is a text variable, so its new value is shown as plain "bob".
            await Write(op, "bob");
            await WaitFor(() => Cell(op).Value.Value == "bob", "value after a removal");
        }

        [Fact]
        public async Task AnUnknownBookmarkIsFadedAndRemovedOnlyAfterAsking()
        {
            // The undo is registered before the bookmark exists, so it is removed even if the test
            // fails midway.
            _undo.Add(() => Bookmarks.Remove(Plant.Id, new[] { "Plant.Line1.Gone" }));
            // A bookmark for a variable the server does not know.
            await Bookmarks.Add(new BookmarkedVariable { AccountId = Plant.Id, Name = "Plant.Line1.Gone", Type = VariableTypes.Text });
            var (model, nav) = await WatchList(Plant);
            var cells = model.ViewModels[0].Cells;
            // The unknown variable's cell is shown faded, at opacity 0.2.
            Assert.Equal(0.2, cells.Single().CellOpacity.Value);

            // Answering no to the removal question keeps the cell and pushes no page; answering
            // yes then removes the cell and the stored bookmark.
            await Answering(false, () => { cells[0].TappedCommand.Execute(null); return Task.CompletedTask; });
            Assert.Single(cells);
            Assert.IsType<WatchListPage>(nav.CurrentPage);
            await Answering(true, () => { cells[0].TappedCommand.Execute(null); return Task.CompletedTask; });
            await WaitFor(() => cells.Count == 0, "removal");
            Assert.Empty(await Bookmarks.GetFavorites(Plant.Id));
        }

        [Fact]
        public async Task MultiServerWatchListHasATabPerActiveAccount()
        {
            // The second account is made the way a user does it on the login page: the parameters
            // are saved, then it connects with the maintainer credentials.
            var second = await OnMain(async () =>
            {
                var m = new ServerLoginPage(null).ViewModel;
                (m.Alias.Value, m.HostName.Value, m.Port.Value, m.IgnoreCertificateErrors.Value) = ("Utilities", "127.0.0.1", _app.Port.ToString(), true);
                m.SaveParameters();
                m.UserName.Value = m.Password.Value = "maintainer";
                await m.Connect();
                return m.Server;
            });
            // Removes the second account when the test ends, and Plant's copy of the bookmark; the
            // second account's copy is removed by the test itself.
            _undo.Add(() => { second.Remove(); return Task.CompletedTask; });
            _undo.Add(() => Bookmarks.Remove(Plant.Id, new[] { "Utilities.Power" }));
            // The same variable is bookmarked under both accounts, giving one cell in each tab.
            foreach (var account in new[] { Plant, second })
                await Bookmarks.Add(new BookmarkedVariable { AccountId = account.Id, Name = "Utilities.Power", Type = VariableTypes.Register });

            // Only active accounts get a tab, titled with the alias, in the order the accounts are
            // listed.
            var (model, nav) = await WatchList(_app.Accounts.Accounts.Where(x => x.IsActive).ToArray());
            Assert.Equal(new[] { "Plant", "Utilities" }, ((WatchListPage)nav.RootPage).Children.Select(c => c.Title));
            // Each tab reads "125 kW" through its own account's connection.
            await WaitFor(() => model.ViewModels.All(m => m.Cells.Single().Value.Value == "125 kW"), "each server's value");

            // Removing it from one server's tab leaves the other server's bookmark.
            await OnMain(() => model.ViewModels[1].Cells[0].RemoveCommand.Execute(null));
            // Only the second account's bookmark is gone; Plant's cell and stored bookmark remain.
            Assert.Empty(await Bookmarks.GetFavorites(second.Id));
            Assert.Single(model.ViewModels[0].Cells);
            Assert.Single(await Bookmarks.GetFavorites(Plant.Id));
        }

        [Fact]
        public async Task DetailsShowTheVariableAndItsCommandsWriteIt()
        {
            // Both restores are registered first, so the server values return to 20 and "nobody"
            // after the commands below.
            Restore("Plant.Line1.Setpoint", "20");
            Restore("Plant.Line1.Operator", "nobody");
            var register = await Details("Plant.Line1.Setpoint", VariableTypes.Register);
            Assert.Equal(20.0, register.VariableValue.Value);
            Assert.Equal(AppResources.EnumQualityGood, register.VariableQuality.Value);
            // The command limits 5 and 80 come from the server; the out-of-range test formats its
            // alert with the same two numbers.
            Assert.Equal((5.0, 80.0), (register.CommandMinimum.Value, register.CommandMaximum.Value));
            // The general properties list the description and then the unit.
            await WaitFor(() => register.GeneralViewModel.Properties.Select(p => p.Value.Value).SequenceEqual(new[] { "Line 1 setpoint", "°C" }), "properties");
            var panel = register.VariableCommandViewModel.RegisterCommandViewModel;
            // SetValue fills the panel and SendCommand writes it; the value read back must then
            // become 30.5.
            await OnMain(() => { panel.SetValue(30.5); panel.SendCommand.Execute(null); });
            await WaitFor(() => Equals(register.VariableValue.Value, 30.5), "register written");

            var bit = await Details("Plant.Line1.Pump1Run", VariableTypes.Bit);
            var buttons = bit.VariableCommandViewModel.BitCommandViewModel;
            await OnMain(() => buttons.SendBitTo0.Execute(null));
            // For this bit, 0 reads as "Stopped" and 1 as "Running"; it is written back to 1, so
            // no undo is needed.
            await WaitFor(() => bit.ValueAsString.Value == "Stopped", "bit written");
            await OnMain(() => buttons.SendBitTo1.Execute(null));
            await WaitFor(() => bit.ValueAsString.Value == "Running", "bit written back");

            var text = await Details("Plant.Line1.Operator", VariableTypes.Text);
            var entry = text.VariableCommandViewModel.TextCommandViewModel;
            // The text entry's ValueAsString is what SendCommand writes.
            await OnMain(() => { entry.ValueAsString.Value = "alice"; entry.SendCommand.Execute(null); });
            await WaitFor(() => Equals(text.VariableValue.Value, "alice"), "text written");
        }

        [Fact]
        public async Task ReadOnlyOutOfRangeAndRefusedWritesAreNotWritten()
        {
            var readOnly = await Details("Plant.Line1.Temperature", VariableTypes.Register);
            // Temperature allows no commands, so the edit command only raises an alert.
            Assert.False(readOnly.CommandAllowed.Value);
            Assert.Contains(AppResources.LabelNoCommandAllowed, await AlertsOf(() => readOnly.EditCommand.Execute(null)));

            var register = await Details("Plant.Line1.Setpoint", VariableTypes.Register);
            var panel = register.VariableCommandViewModel.RegisterCommandViewModel;
            var alerts = await AlertsOf(() => { panel.SetValue(90); panel.SendCommand.Execute(null); });
            Assert.Contains(string.Format(AppResources.LabelRegisterOutOfRange, 5.0, 80.0), alerts);

            // The server refuses a write to a read-only variable, and to one it does not know.
            var status = (await Details("Plant.Line1.Status", VariableTypes.Text)).VariableCommandViewModel.TextCommandViewModel;
            // Here the app sends the write and the server refuses it; the alert joins
            // LabelValueNotChanged and the reason with a new line.
            alerts = await AlertsOf(() => { status.ValueAsString.Value = "Stopped"; status.SendCommand.Execute(null); });
            Assert.Contains(AppResources.LabelValueNotChanged + Environment.NewLine + AppResources.LabelNoCommandAvailable, alerts);
            // The write goes through VariableCommander directly, as the details page cannot be
            // opened for an unknown variable.
            alerts = await AlertsOf(() => Write("Plant.Line1.Gone", "x"));
            Assert.Contains(AppResources.LabelValueNotChanged + Environment.NewLine + AppResources.ExceptionUnknownVariable, alerts);

            // Details of an unknown variable say so once and stop reading it.
            VariableDetailsProvider gone = null;
            // Constructing the provider alone raises the alert and sets UnknownVariable.
            alerts = await AlertsOf(() => gone = new VariableDetailsProvider(Plant, "Plant.Line1.Gone", VariableTypes.Text));
            Assert.Contains(string.Format(AppResources.ExceptionUnknownVariable, "Plant.Line1.Gone"), alerts);
            Assert.True(gone.UnknownVariable);
            Assert.Equal(20.0, register.VariableValue.Value);
        }
    }
}
