/*
 * Runs the account lifecycle against the server and account store that the shared "App" fixture
 * provides. A login page's view model is filled in the way a user fills it, then connected,
 * renamed, logged out and removed. Each step is checked in the fixture's account collection and in
 * ServerManagement's account list for the configured client id. NewAccountPage builds those pages,
 * and AlertsOf records the alert texts that an action raises. The second test covers refusals: a
 * wrong password, an empty host, and a session ended on the server. It ends by reconnecting the
 * default account, so later tests in the collection find it logged in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.Accounts.EditAccount;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.Core.EventArg;
using ElvaTo.Exceptions;
using ElvaTo.Helpers;
using ElvaTo.Lib.Droid.Dependencies;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using ElvaTo.WebServices.OAuth;
using ElvaTo.WebServices.OAuth.Models;
using Net.Shared;
using Xamarin.Forms;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// Server accounts: add, log in, status, edit, log out, remove, and what is refused.
    /// </summary>
    [Collection("App")]
    public class AccountsTests
    {
        private readonly AppFixture _app;

        public AccountsTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// A new account page with the values the editing page sets, as the user types them.
        /// </summary>
        private Task<ServerLoginPage> NewAccountPage(string alias, string host, string user, string password) => OnMain(() =>
        {
            var page = new ServerLoginPage(null);
            var model = page.ViewModel;
            model.Alias.Value = alias;
            model.HostName.Value = host;
            model.Port.Value = _app.Port.ToString();
            model.IgnoreCertificateErrors.Value = true;
            // SaveParameters runs before the user name and password are filled in, so only the
            // alias, host, port and certificate flag pass through it here.
            model.SaveParameters();
            model.UserName.Value = user;
            model.Password.Value = password;
            return Task.FromResult(page);
        });

        /// <summary>
        /// The texts of the alerts the app shows while the action runs.
        /// </summary>
        private static async Task<List<string>> AlertsOf(System.Func<Task> action)
        {
            var alerts = new List<string>();
            // A fresh object is the subscriber key, so Unsubscribe removes only this call's
            // handler and leaves any other listener on the same signal.
            var listener = new object();
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(listener, Page.AlertSignalName, (p, a) => alerts.Add(a.Message));
            try
            {
                await OnMain(action);
                // The empty pass through OnMain gives alerts posted during the action a turn to
                // arrive before the subscription ends.
                await OnMain(() => { });
            }
            finally
            {
                // Unsubscribing in finally keeps a throwing action from leaving the handler live
                // for later tests.
                MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(listener, Page.AlertSignalName);
            }
            return alerts;
        }

        [Fact]
        public async Task AddLogInCheckEditLogOutAndRemoveAnAccount()
        {
            var page = await NewAccountPage("Second plant", "127.0.0.1", "maintainer", "maintainer");
            var model = page.ViewModel;
            var account = model.Server;

            await OnMain(() => model.Connect());
            Assert.True(model.LoggedIn.Value);
            Assert.Contains(account, _app.Accounts.Accounts);
            // The wait needs at least one feature, and none of them still loading. The next
            // assertion then names any inaccessible feature by its ResourceKey in the failure
            // message.
            await WaitFor(() => model.ServerStatus.Value?.Features.Count > 0 && model.ServerStatus.Value.Features.All(f => !f.Loading), "status pings");
            Assert.All(model.ServerStatus.Value.Features, f => Assert.True(f.Accessible, f.ResourceKey));

            await OnMain(() =>
            {
                model.Alias.Value = "Plant 2";
                model.SaveParameters();
            });
            // The alias is read back through GetAccountById, so the stored account carries the new
            // name and not only the view model. IsActive shows that saving did not log the account
            // out.
            Assert.Contains(_app.Accounts.GetAccountById(account.Id).Alias, new[] { "Plant 2" });
            Assert.True(account.IsActive);

            // The server list's cell: log out while a request the server refused renews the token; the
            // logout stands. Then remove after saying yes.
            var cell = await OnMain(() => Task.FromResult(new ElvaTo.Accounts.Accounts.ServerCell { BindingContext = account }));
            // The logout and the refused request start in the same main-thread delegate. The
            // request's exception reaches the test through refused, and the wait that follows
            // shows the logout still completes.
            Task refused = null;
            await OnMain(() =>
            {
                cell.LogoutCommand.Execute(null);
                refused = account.Authenticator.Request((secure, header) => Task.FromException(new SvUnauthorizedException()));
            });
            await Assert.ThrowsAnyAsync<SvUnauthorizedException>(() => refused);
            await WaitFor(() => !account.IsActive, "logout");
            await Answering(true, () => { cell.RemoveCommand.Execute(null); return Task.CompletedTask; });
            await WaitFor(() => !_app.Accounts.Accounts.Contains(account), "removal");
            // Removal is checked in ServerManagement.GetAccounts for Config.ClientID as well as in
            // the in-memory Accounts collection.
            Assert.DoesNotContain(((ElvaTo.Authentication.Dependencies.ServerManagement)_app.Accounts).GetAccounts(Config.ClientID), a => a.Id == account.Id);
        }

        [Fact]
        public async Task WrongPasswordMissingHostAndADroppedSessionAreRefused()
        {
            var page = await NewAccountPage("Wrong", "127.0.0.1", "operator", "not the password");
            var alerts = await AlertsOf(() => page.ViewModel.Connect());
            Assert.False(page.ViewModel.LoggedIn.Value);
            Assert.Contains(AppResources.ExceptionInvalidGrant, alerts);

            var noHost = await NewAccountPage("No host", "", "operator", "operator");
            alerts = await AlertsOf(() => noHost.ViewModel.Connect());
            // An empty host is refused with ExceptionNotNull formatted with the host label, and
            // the account is never added.
            Assert.Contains(string.Format(AppResources.ExceptionNotNull, AppResources.LabelHost), alerts);
            Assert.DoesNotContain(_app.Accounts.Accounts, a => a.Alias == "No host");
            // The refused account, not logged in, goes through its row's "Remove" on the servers page, after saying yes.
            var refusedAccount = page.ViewModel.Server;
            await Answering(true, () =>
            {
                // A new ServersListPage is built, and the row is found by its binding context. Its
                // Remove context action is fired through the item's single tap gesture recognizer.
                var list = new ElvaTo.Accounts.Accounts.ServersListPage().Descendants().OfType<ListView>().Single();
                var row = (ElvaTo.Accounts.Accounts.ServerCell)list.TemplatedItems.Single(c => c.BindingContext == refusedAccount);
                var remove = row.ContextActions.Single(a => a.Text == AppResources.ButtonRemove);
                ((TapGestureRecognizer)remove.GestureRecognizers.Single()).SendTapped(remove);
                return Task.CompletedTask;
            });
            await WaitFor(() => !_app.Accounts.Accounts.Contains(refusedAccount), "removal of a logged-out account");
            Assert.DoesNotContain(((ElvaTo.Authentication.Dependencies.ServerManagement)_app.Accounts).GetAccounts(Config.ClientID), a => a.Id == refusedAccount.Id);

            // The default account's session ends on the server (its token logged out from elsewhere); an
            // alarm push then finds the account refused. One notice names the account, and its tap carries
            // the account's id.
            var plant = _app.DefaultAccount;
            // The expected notice is ExceptionCredentialsRequired formatted with "Plant" and an
            // empty second argument.
            var notice = string.Format(AppResources.ExceptionCredentialsRequired, "Plant", "");
            ((AuthNotificationClient)Kernel.Get<IAuthNotificationClient>()).ClearNotifications(null);
            // The token is logged out through the web client directly, so the app's account still
            // holds a session the server no longer accepts.
            await plant.Authenticator.Request((secure, header) =>
                new AuthenticationWebClient(plant.RegistryService, new RawRestClient()).Logout(new RequestParameters(header.Value, secure), default));
            try
            {
                await OnMain(() => PushManager.Instance.OnMessage(PushManager.Types.Alarming,
                    new PushMessageEventArgs(PushManager.Types.Alarming, new Dictionary<string, string> { ["serverId"] = plant.Id })));
                await WaitFor(() => PlatformTests.Posted(notice) != null, "one login notice");
                // Sending the notice's content intent stands for a tap. After one main-thread
                // turn, the activity's intent must carry the account id under
                // KEY_NOTIFICATIONDATA.
                PlatformTests.Posted(notice).ContentIntent.Send();
                await OnMain(() => { });
                Assert.Equal(plant.Id, _app.Activity.Intent.GetStringExtra(NotificationClient.KEY_NOTIFICATIONDATA));
            }
            finally
            {
                // Reconnecting in finally restores the default account for later tests, even when
                // the notice assertions fail.
                await OnMain(() => _app.Accounts.DefaultConnect());
                await WaitFor(() => plant.IsActive, "login");
            }
        }
    }
}
