/*
 * Tests that run against the live app and the local server from the shared "App" fixture, on
 * `_app.Port`. They check the services the kernel resolves at start, the notifications posted for
 * a raised alarm and for a refused refresh token and the page each tap opens, the reloading of
 * managed configuration, and certificate handling for logins, uploads and web requests. All tests
 * in the collection share the fixture's Xamarin.Forms application, the static `Restrictions` state
 * and the global `ServicePointManager` callback. Each test that changes one of these restores it
 * in a `finally` block. Main-thread work goes through `OnMain` and polling through `WaitFor`, both
 * imported from `AppFixture`.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ElvaTo.Accounts.Accounts;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Alarming.Inbox.View;
using ElvaTo.ApplicationMenu;
using ElvaTo.Authentication.Dependencies;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.Interfaces;
using ElvaTo.Lib.Droid.Dependencies;
using ElvaTo.Lib.Droid.Dependencies.Accounts;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Models;
using ElvaTo.Resources;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Xunit;
using static ElvaTo.Tests.AppFixture;

#pragma warning disable SYSLIB0014 // CertificateValidator is a ServicePointManager callback

namespace ElvaTo.Tests
{
    /// <summary>
    /// The Android platform classes: the services the start builds, notifications and their taps,
    /// managed configuration and certificate checks.
    /// </summary>
    [Collection("App")]
    public class PlatformTests
    {
        private readonly AppFixture _app;

        public PlatformTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// `Menu` is null when the main page is not a `MenuPageMultiservers`, and `Shown` then
        /// throws; `Shown` itself is null when the detail page is not a `NavigationPage`.
        /// </summary>
        private static MenuPageMultiservers Menu => Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers;
        private static Xamarin.Forms.Page Shown => (Menu.Detail as Xamarin.Forms.NavigationPage)?.RootPage;

        /// <summary>
        /// The posted notification whose title and text hold the given text, as the status bar shows it.
        /// </summary>
        internal static Notification Posted(string text) =>
            ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService)).GetActiveNotifications()
                .Select(n => n.Notification).FirstOrDefault(n => (n.Extras.GetString(Notification.ExtraTitle) + ": " + n.Extras.GetString(Notification.ExtraText)).Contains(text));

        private Task WriteLowPressure(bool on) => _app.Write("Plant.Alarms.LowPressure", on);

        [Fact]
        public void StartBuildsFilesLogsDatabaseAccountsAndNotificationsOnThePlatform()
        {
            var files = Kernel.Get<IFileService>();
            // An External path is expected to lie under the fixture's home folder, so the round
            // trip below stays inside the test's own folder.
            var path = files.GetFilePath("note.txt", FileNature.External);
            Assert.StartsWith(_app.Home, path);
            files.SaveFile(path, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, files.ReadFile(path));
            files.RemoveFile(path);
            Assert.False(File.Exists(path));

            Messager.LogInfo("[TEST]", "platform check");
            // The flush makes NLog write out what it holds, so the log file read next already
            // contains the line.
            NLog.LogManager.Flush();
            Assert.Contains("platform check", File.ReadAllText(Path.Combine(_app.Home, "external", "cache", "Logs", "current.txt")));

            // The database is in the app's files folder; a storage made again reads the saved default account.
            Assert.IsType<SQLiteClient>(Kernel.Get<ISQLite>());
            Assert.True(File.Exists(Path.Combine(_app.Home, "files", "ElvaTo.db3")));
            // Tuple comparison lets one assertion report all five account fields at once when any
            // of them differ.
            var storage = new AccountsPlatformService().AccountsService;
            Assert.IsType<AccountsSqLiteStorage>(storage);
            var saved = storage.GetAccounts(Config.ClientID).Single(a => a.Id == Restrictions.DefaultAccountId);
            Assert.Equal(("Plant", "127.0.0.1", _app.Port.ToString(), "operator", true), (saved.Alias, saved.Host, saved.Port, saved.Username, saved.IgnoreCertificateErrors));
            Assert.Equal(_app.DefaultAccount.RefreshToken, saved.RefreshToken);

            // Each notification interface must resolve to its Android client, not to some other
            // implementation.
            Assert.IsType<AuthNotificationClient>(Kernel.Get<IAuthNotificationClient>());
            Assert.IsType<AlarmNotificationClient>(Kernel.Get<IAlarmNotificationClient>());
            Assert.IsType<MessagingNotificationClient>(Kernel.Get<IMessagingNotificationClient>());
        }

        [Fact]
        public async Task ANewAlarmIsNotifiedAndItsTapOpensTheInbox()
        {
            await WriteLowPressure(true);
            try
            {
                // `Posted` matches on "title: text", so this string spans both the notification's
                // title and its text.
                await WaitFor(() => Posted("Low pressure on line 2: Alarm on not ack") != null, "alarm notification");
                // Sending the content intent does what a tap in the status bar does.
                Posted("Low pressure on line 2: Alarm on not ack").ContentIntent.Send();
                await WaitFor(() => Shown is InboxPage, "inbox");
            }
            finally
            {
                // Clearing the alarm and returning to the Garlatia page leave the app as the next
                // test in the collection expects to find it.
                await WriteLowPressure(false);
                await OnMain(() => Menu.OpenPage(ApplicationPages.Garlatia, null));
            }
        }

        [Fact]
        public async Task ARefusedRefreshTokenDisablesTheAccountAndAsksForCredentials()
        {
            // The "expired" refresh token is one the server refuses, so the first request has to
            // fail.
            var account = await OnMain(() => Task.FromResult(new TaldaTec { Alias = "Old plant", Host = "127.0.0.1", Port = _app.Port.ToString(), IgnoreCertificateErrors = true, RefreshToken = "expired" }));
            await OnMain(() => { });
            ((AuthNotificationClient)Kernel.Get<IAuthNotificationClient>()).ClearNotifications(null);
            // The request callback does nothing, because only the failed token refresh matters
            // here; after it the account must be inactive.
            await Assert.ThrowsAnyAsync<Exception>(() => account.Authenticator.Request((secure, header) => Task.CompletedTask));
            Assert.False(account.IsActive);
            // The resource text is formatted with the alias and an empty second argument, the same
            // way the posted login notification is expected to read.
            await WaitFor(() => Posted(string.Format(AppResources.ExceptionCredentialsRequired, "Old plant", "")) != null, "login notification");
            try
            {
                Posted(string.Format(AppResources.ExceptionCredentialsRequired, "Old plant", "")).ContentIntent.Send();
                await WaitFor(() => Shown is ServersListPage, "servers page");
            }
            finally
            {
                await OnMain(() => Menu.OpenPage(ApplicationPages.Garlatia, null));
            }
        }

        [Fact]
        public void ManagedConfigurationPresetsTheDefaultAccountAndLocksSettings()
        {
            // These values come from the fixture's settings file and match the default account the
            // start saved to storage.
            Assert.Equal(("Plant", "127.0.0.1", _app.Port.ToString(), "operator", true),
                (Restrictions.DefaultAccountAlias, Restrictions.DefaultAccountHost, Restrictions.DefaultAccountPort, Restrictions.DefaultAccountUser, Restrictions.DefaultAccountIgnoreCertificateErrors));

            // Another policy, loaded as at a new start.
            var settings = RestrictionsManager.SettingsFile;
            void Load(string file)
            {
                RestrictionsManager.SettingsFile = file;
                // Clearing the private static `loaded` flag through reflection lets
                // `LoadManagedConfiguration` read the file again, as at a new start.
                typeof(Restrictions).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                Restrictions.LoadManagedConfiguration();
            }
            var policy = Path.Combine(_app.Home, "policy.json");
            // The policy sets only some keys. The alias is given but the host is not, so the host
            // comes out null. `InvertedOrderAlarmsEnabled` is absent and stays true.
            // `MuteAlarmNotifications` and `VarUpdatePeriod` carry through into `Config`.
            File.WriteAllText(policy, "{\"Accounts\": {\"CanAddAccounts\": false, \"Default\": {\"DefaultAccountAlias\": \"Site\"}}, " +
                "\"Alarms\": {\"MuteAlarmNotifications\": true, \"MuteAlarmNotificationsEnabled\": false}, \"General\": {\"VarUpdatePeriod\": 7}}");
            try
            {
                Load(policy);
                Assert.Equal("Site", Restrictions.DefaultAccountAlias);
                Assert.Null(Restrictions.DefaultAccountHost);
                Assert.False(Restrictions.CanAddAccounts);
                Assert.False(Restrictions.MuteAlarmNotificationsEnabled);
                Assert.True(Restrictions.InvertedOrderAlarmsEnabled);
                Assert.True(Config.MuteAlarmNotifications);
                Assert.Equal(7, Config.VarUpdatePeriod);
            }
            finally
            {
                // Reloading the original file undoes the policy, which the `CanAddAccounts` check
                // after the `try` block confirms.
                Load(settings);
            }
            Assert.True(Restrictions.CanAddAccounts);
        }

        [Fact]
        public async Task OnlyAccountsIgnoringCertificateErrorsReachTheSelfSignedServer()
        {
            foreach (var ignore in new[] { false, true })
            {
                var account = await OnMain(() => Task.FromResult(new TaldaTec { Host = "127.0.0.1", Port = _app.Port.ToString(), IgnoreCertificateErrors = ignore }));
                await OnMain(() => { });
                // The server's certificate is self-signed, so a login with
                // `IgnoreCertificateErrors` false is expected to throw. A login with it true
                // succeeds and is logged out again.
                var error = await Record.ExceptionAsync(() => account.Authenticator.Login("operator", "operator"));
                Assert.True(ignore == (error == null), error?.ToString());
                if (ignore) await account.Authenticator.Logout();
            }

            // An upload that ignores them reaches the server (which refuses a made-up token); the
            // next upload, which doesn't, is still stopped by the certificate check.
            var file = Path.Combine(_app.Home, "upload.bin");
            File.WriteAllBytes(file, new byte[] { 1 });
            foreach (var ignore in new[] { true, false })
            {
                var error = await Record.ExceptionAsync(() => new FileUploader().UploadFile(ignore, "made-up", $"https://127.0.0.1:{_app.Port}/Messaging/v2/Messages/Upload", new { }, file, 1, null, default));
                // `is` binds tighter than `==`, so this checks that only the ignoring upload ends
                // in a `BrareTec` error, the server's refusal of the made-up token.
                Assert.True(ignore == error is Exceptions.BrareTec, error?.ToString());
            }

            // The validation callback for web requests lets through only hosts of accounts that ignore errors.
            CertificateValidator.AttachCertificateValidationCallback();
            try
            {
                foreach (var (host, accepted) in new[] { ("127.0.0.1", true), ("localhost", false) })
                {
                    // Disposing the response releases the connection once the handshake has been
                    // accepted.
                    var error = await Record.ExceptionAsync(async () => (await WebRequest.CreateHttp($"https://{host}:{_app.Port}/").GetResponseAsync()).Dispose());
                    Assert.True(accepted == (error == null), host + ": " + error);
                }
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }
    }
}
