/*
 * Drives the alarm features against the fixture's server, whose alarms the tests raise and clear
 * by writing variables through SetAlarm. The list test opens the alarm page through the menu and
 * narrows it on the filter page. It then acknowledges, masks and unmasks single alarms, and
 * finally restores the account's filter and the start page. The other tests cover the dashboard
 * preview and the inbox fed by the alarm service with its notifications. They also check a
 * Firebase push handled while that service is stopped, the polling rules of
 * AlarmingStorageProvider, and the event filter's locked codes and parent–child selection. Most
 * tests return the shared main page, services and alarms to how they found them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ElvaTo.Alarming.Inbox.Dependencies;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Alarming.Inbox.ViewModel;
using ElvaTo.Alarming.List.Filter;
using ElvaTo.Alarming.List.ViewModel;
using ElvaTo.Alarming.View;
using ElvaTo.ApplicationMenu;
using ElvaTo.Core;
using ElvaTo.Core.ServerManagement;
using ElvaTo.CustomControls.Filter;
using ElvaTo.Lib.Droid.Dependencies;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Lib.Droid.Push;
using ElvaTo.MaintenanceBoard;
using ElvaTo.WebServices.RealtimeAlarm;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using Firebase.Messaging;
using Net.Shared;
using Net.Shared.Exceptions;
using Xamarin.Forms;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// Alarms: the list with its filter and commands, the preview, the inbox and the alarm service.
    /// </summary>
    [Collection("App")]
    public class AlarmingTests
    {
        /// <summary>
        /// These are variable names on the server, and these two are the alarms the list test
        /// expects to remain after filtering.
        /// </summary>
        private const string HighTemp = "Plant.Alarms.HighTemp", LowPressure = "Plant.Alarms.LowPressure";
        private readonly AppFixture _app;

        public AlarmingTests(AppFixture app)
        {
            _app = app;
        }

        private static MenuPageMultiservers Menu => Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers;

        /// <summary>
        /// Raises or clears an alarm on the server, as the plant does.
        /// </summary>
        private Task SetAlarm(string name, bool on) => _app.Write(name, on);

        [Fact]
        public async Task TheAlarmListShowsFiltersAcknowledgesMasksAndUnmasksAlarms()
        {
            var account = _app.DefaultAccount;
            // The account's filter is kept so it can be put back at the end, because closing the
            // filter page writes into account.AlarmFilter.
            var filterBefore = account.AlarmFilter;
            await OnMain(() => Menu.OpenPage(ApplicationPages.Alarming, null, account.Id));
            var nav = (NavigationPage)Menu.Detail;
            var vm = (AlarmListViewModel)nav.RootPage.BindingContext;
            // The server's four alarms must all be listed before any filter is applied.
            await WaitFor(() => vm.Cells.Count == 4, "the server's alarms");
            AlarmListCellViewModel Cell(string name) => vm.Cells.FirstOrDefault(c => c.Identifier == name);

            // The filter page: levels 2 to 3, and the unavailable events with all their children.
            await OnMain(() => vm.ChangeFilterCommand.Execute(null));
            await WaitFor(() => nav.CurrentPage is SvEventFilterPage, "filter page");
            var filter = (SvEventFilterViewModel)nav.CurrentPage.BindingContext;
            await OnMain(() =>
            {
                filter.Minimum.Value = 2;
                filter.Maximum.Value = 3;
                // Selecting AlarmUnavailable also selects its children, which is why
                // AlarmInhibited shows up in EventCodes further down.
                filter.Events.First(e => (AlarmSupportedEventCode)e.EventCode == AlarmSupportedEventCode.AlarmUnavailable).Selected.Value = true;
            });
            // Back to the list.
            await OnMain(() => nav.PopAsync());
            await WaitFor(() => vm.Cells.Count == 2 && Cell(HighTemp) != null && Cell(LowPressure) != null, "filtered list");
            Assert.Equal(3, account.AlarmFilter.MaxLevel);
            Assert.Contains(nameof(AlarmSupportedEventCode.AlarmInhibited), account.AlarmFilter.EventCodes);

            await OnMain(() =>
            {
                Cell(HighTemp).Selected.Value = true;
                // AckCommand acts on the selected cells. The wait checks that HighTemp came back
                // from the server as AlarmOnAck.
                vm.AckCommand.Execute(null);
            });
            await WaitFor(() => Cell(HighTemp).EventCode == AlarmSupportedEventCode.AlarmOnAck, "acknowledged");
            await OnMain(() =>
            {
                // Leaving selection mode drops HighTemp's selection, so MaskCommand reaches only
                // LowPressure.
                vm.ExitSelectionMode();
                Cell(LowPressure).Selected.Value = true;
                vm.MaskCommand.Execute(null);
            });
            await WaitFor(() => Cell(LowPressure).EventCode == AlarmSupportedEventCode.AlarmUserMasked, "masked");
            // No new selection is made before UnmaskCommand. The wait shows LowPressure coming
            // back as AlarmOffNotAck.
            await OnMain(() => vm.UnmaskCommand.Execute(null));
            await WaitFor(() => Cell(LowPressure).EventCode == AlarmSupportedEventCode.AlarmOffNotAck, "unmasked");

            // As found: the alarm raised again, no filter, no list polling, the start page.
            await SetAlarm(HighTemp, false);
            await SetAlarm(HighTemp, true);
            await OnMain(() => vm.Dispose());
            account.AlarmFilter = filterBefore;
            await OnMain(() => Menu.OpenPage(ApplicationPages.Garlatia, null));
        }

        [Fact]
        public async Task TheDashboardPreviewShowsTheAccountsAlarms()
        {
            var vm = await OnMain(() => Task.FromResult(new MaintenanceDashboardViewModel(_app.DefaultAccount)));
            var page = await OnMain(() => Task.FromResult(new MaintenanceDashboardPage(vm)));
            // The view model loads with the page's Navigation, and only then does the preview list
            // fill.
            await OnMain(() => vm.InitializeAsync(page.Navigation));
            // The preview is found inside the grid of the page's "Alarms" content view.
            var preview = ((Grid)page.FindByName<ContentView>("Alarms").Content).Children.OfType<AlarmListPreview>().Single();
            var list = preview.FindByName<ListView>("PreviewListView");
            // ItemsSource is null until it loads, so the null-propagated result is compared with
            // true.
            await WaitFor(() => list.ItemsSource?.Cast<AlarmListCellViewModel>().Any(c => c.PreviewText.Value == "High temperature on line 1") == true, "preview");
            await OnMain(() => page.Dispose());
        }

        /// <summary>
        /// Whether the alarm notification shows the raised alarm (the notification client keeps what it shows).
        /// </summary>
        private bool Notified(string name) => AlarmNotificationClient.AlarmNotifiedItems.TryGetValue(_app.DefaultAccount.Id, out var shown)
            && shown.ToList().Any(a => a.VariableName == name && a.eventCode == AlarmSupportedEventCode.AlarmOnNotAck);

        [Fact]
        public async Task TheAlarmServiceStoresAndNotifiesNewAlarmsAndTheInboxMarksThemRead()
        {
            // The inbox, opened as the menu opens it, then an alarm raised on the server.
            await OnMain(() => Menu.OpenPage(ApplicationPages.AlarmingInbox, null));
            var vm = (InboxViewModel)((NavigationPage)Menu.Detail).RootPage.BindingContext;
            await SetAlarm(LowPressure, true);
            await WaitFor(() => Notified(LowPressure), "notification");
            // Matching both the identifier and AlarmOnNotAck keeps an older inbox entry of the
            // same variable in another state from being picked.
            InboxCellViewModel Cell() => vm.Cells.FirstOrDefault(c => c.Identifier == LowPressure && c.EventCode == AlarmSupportedEventCode.AlarmOnNotAck);
            await WaitFor(() => Cell()?.Unread.Value == true, "unread in the inbox");
            // The unique id is kept because the cell leaves the inbox later in the test.
            var id = Cell().UniqueId;

            var storage = Kernel.Get<IAlarmingStorage>(true);
            var read = new TaskCompletionSource();
            // TrySetResult tolerates AlarmRead firing more than once. WaitAsync fails the test
            // with a timeout if the read never arrives within 30 s.
            EventHandler onRead = (s, e) => read.TrySetResult();
            storage.AlarmRead += onRead;
            await OnMain(() =>
            {
                Cell().Selected.Value = true;
                vm.MarkAsReadCommand.Execute(null);
            });
            await read.Task.WaitAsync(TimeSpan.FromSeconds(30));
            storage.AlarmRead -= onRead;
            // A fresh AlarmInboxReader reads the storage on its own, so the unread flag is checked
            // where it is stored and not in the view model.
            var reader = new AlarmInboxReader();
            await reader.InitializeAsync();
            Assert.False(reader.Alarms.Single(a => a.Id == id).Unread);

            // Acknowledged, it leaves the notification list: the inbox drops it, with no new unread alarm and no notification.
            var unread = await storage.UnreadAlarms();
            // The acknowledgement goes through RealTimeAlarmWebClient directly, outside the app's
            // own commands, and must return true.
            Assert.True(await new RealTimeAlarmWebClient(_app.DefaultAccount.Authenticator, _app.DefaultAccount.RegistryService).Ack(new[] { LowPressure }, default));
            await WaitFor(() => vm.Cells.All(c => c.UniqueId != id), "dropped from the inbox");
            Assert.Equal(unread, await storage.UnreadAlarms());
            // Only entries in a state other than AlarmOnNotAck are ruled out, so no acknowledged
            // LowPressure entry may stay among the notified items.
            Assert.DoesNotContain(AlarmNotificationClient.AlarmNotifiedItems[_app.DefaultAccount.Id].ToList(), a => a.VariableName == LowPressure && a.eventCode != AlarmSupportedEventCode.AlarmOnNotAck);
            await SetAlarm(LowPressure, false);
            await OnMain(() => Menu.OpenPage(ApplicationPages.Garlatia, null));
        }

        [Fact]
        public async Task AnAlarmPushMakesTheAppFetchAndNotifyNewAlarms()
        {
            var context = Android.App.Application.Context;
            await OnMain(() => context.StopService(new Intent(context, typeof(AlarmingBackgroundServiceWrapper))));
            try
            {
                // The wait scans up to 100 running services for the wrapper's class name, so the
                // push below is handled without the background service.
                await WaitFor(() => !((ActivityManager)context.GetSystemService(Context.ActivityService)).GetRunningServices(100)
                    .Any(s => s.Service.ClassName == typeof(AlarmingBackgroundServiceWrapper).FullName), "alarm service stopped");
                // Clearing then raising HighTemp makes it new, so a notification can only come
                // from the fetch the push starts.
                await SetAlarm(HighTemp, false);
                await SetAlarm(HighTemp, true);
                await OnMain(() => new PNFirebaseMessagingService().OnMessageReceived(
                    new RemoteMessage(new Dictionary<string, string> { ["type"] = "alarm", ["serverId"] = _app.DefaultAccount.Id })));
                await WaitFor(() => Notified(HighTemp), "notification after the push");
            }
            finally
            {
                // The service is restarted with WrapClientInfo in finally, so later tests have it
                // running even if the notification never came.
                await OnMain(() => BackgroundServiceHelper.StartService(context, typeof(AlarmingBackgroundServiceWrapper), BackgroundServiceHelper.WrapClientInfo()));
            }
        }

        [Fact]
        public async Task AlarmPollingWaitsForTheRefreshPeriodWithoutReportingAnError()
        {
            var account = _app.DefaultAccount;
            using var provider = new AlarmingStorageProvider(account, null, Kernel.Get<IAlarmingStorage>(true));
            // Polling before the notification configuration is loaded throws
            // NotSupportedException.
            await Assert.ThrowsAsync<NotSupportedException>(provider.Poll);
            var filter = await provider.GetNotificationConfiguration();
            // Within 30 s of loading the configuration, a missing subscription is not yet an error.
            await Assert.ThrowsAsync<IgnoreException>(provider.Poll);
            // After Add subscribes the filter, the first Poll succeeds. A second Poll right away
            // throws IgnoreException, because the refresh period has not passed.
            await provider.Add(filter);
            await provider.Poll();
            await Assert.ThrowsAsync<IgnoreException>(provider.Poll);

            // Scheduled as the provider schedules polls, a skipped poll leaves the alarm feature accessible.
            account.SetFeatureStatus(ServerHealthManager.Features.Alarming, null);
            await new RequestScheduler().RequestLoading(ServerHealthManager.Features.Alarming, account, a => provider.Poll());
            Assert.True(account.IsFeatureAccessible(ServerHealthManager.Features.Alarming));
            // Remove takes back the subscription added above. The using declaration then disposes
            // the provider.
            await provider.Remove();
        }

        [Fact]
        public async Task TheEventFilterLocksTheServersEventsKeepsParentAndChildrenInStepAndWritesNothingWhenFilteringIsOff()
        {
            var nav = (NavigationPage)Menu.Detail;
            // changed counts FilterChanged across both openings, so it shows that the second,
            // filter-disabled session raised nothing.
            var changed = 0;
            async Task<SvEventFilterViewModel> Open(AlarmRequestParameters p)
            {
                var filterer = new AlarmFilterer(p);
                filterer.FilterChanged += (s, e) => changed++;
                await OnMain(() => filterer.Open(nav.Navigation));
                return (SvEventFilterViewModel)nav.CurrentPage.BindingContext;
            }
            Task Close() => OnMain(() => nav.PopAsync());

            // AlarmOnNotAck is locked, so its row is disabled while the others stay editable.
            var parameters = new AlarmRequestParameters { AllowFiltering = true, LockedEventCodes = { nameof(AlarmSupportedEventCode.AlarmOnNotAck) } }
                .InitEventCodes(new[] { AlarmSupportedEventCode.AlarmOnNotAck });
            var f = await Open(parameters);
            SvEventViewModel E(AlarmSupportedEventCode c) => f.Events.First(e => (AlarmSupportedEventCode)e.EventCode == c);
            Assert.False(E(AlarmSupportedEventCode.AlarmOnNotAck).Enabled.Value);
            Assert.True(E(AlarmSupportedEventCode.AlarmOffNotAck).Enabled.Value);
            await OnMain(() =>
            {
                // Selecting the parent selects AlarmInhibited, and unselecting that child then
                // unselects the parent.
                E(AlarmSupportedEventCode.AlarmUnavailable).Selected.Value = true;
                Assert.True(E(AlarmSupportedEventCode.AlarmInhibited).Selected.Value);
                E(AlarmSupportedEventCode.AlarmInhibited).Selected.Value = false;
            });
            Assert.False(E(AlarmSupportedEventCode.AlarmUnavailable).Selected.Value);
            await Close();
            // Closing raises FilterChanged once. EventCodes keeps AlarmUserMasked and loses the
            // unselected AlarmInhibited.
            Assert.Equal(1, changed);
            Assert.Contains(nameof(AlarmSupportedEventCode.AlarmUserMasked), parameters.EventCodes);
            Assert.DoesNotContain(nameof(AlarmSupportedEventCode.AlarmInhibited), parameters.EventCodes);

            // With filtering off, every row is disabled and a changed Minimum is not written back:
            // no FilterChanged is raised and MinLevel stays 0.
            parameters.AllowFiltering = false;
            f = await Open(parameters);
            Assert.All(f.Events, e => Assert.False(e.Enabled.Value));
            await OnMain(() => f.Minimum.Value = 9);
            await Close();
            Assert.Equal(1, changed);
            Assert.Equal(0, parameters.MinLevel);
        }
    }
}
