using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.Models;
using Garlatia.Droid;
using Microsoft.AspNetCore.Builder;
using Net.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace ElvaTo.Tests
{
    /// <summary>
    /// The app started as Android starts it (MainApplication, then MainActivity's OnCreate and
    /// OnResume), with its managed configuration pointing the default account ("Plant", user
    /// operator) at the server stand-in running in this process. The app's folders are a new
    /// temporary folder.
    /// </summary>
    public sealed class AppFixture : IAsyncLifetime
    {
        private WebApplication _server;

        public string Home { get; } = Directory.CreateTempSubdirectory("elvato-tests").FullName;
        public int Port { get; private set; }
        public MainActivity Activity { get; private set; }

        public IAccountManagement Accounts => Kernel.Get<IAccountManagement>(false);
        public TaldaTec DefaultAccount => Accounts?.Accounts.FirstOrDefault(a => a.Id == "default");

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("ELVATO_HOME", Home);
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Home, "files"));
            (_server, Port) = await Server.ServerHost.StartAsync();
            var settings = Path.Combine(Home, "settings.json");
            File.WriteAllText(settings, "{\"Accounts\": {\"Default\": {\"DefaultAccountAlias\": \"Plant\", \"DefaultAccountHost\": \"127.0.0.1\", " +
                $"\"DefaultAccountPort\": \"{Port}\", \"DefaultAccountUser\": \"operator\", \"DefaultAccountPass\": \"operator\", " +
                "\"DefaultAccountIgnoreCertificateErrors\": true}}}");
            RestrictionsManager.SettingsFile = settings;
            await OnMain(() =>
            {
                new MainApplication().OnCreate();
                // A user who accepted the terms of use (Assets/GCU.md, the tests' own) before.
                (Config.GCUAcceptedContent, Config.GCUAcceptedFile) = ("accepted", "GCU.md");
                Activity = new MainActivity { Intent = new Intent(Intent.ActionMain) };
                Activity.PerformCreate(null);
                Activity.PerformResume();
            });
            await WaitFor(() => DefaultAccount?.IsActive == true);
        }

        public async Task DisposeAsync()
        {
            await OnMain(() =>
            {
                Activity.PerformPause();
                Activity.PerformDestroy();
            });
            await _server.StopAsync();
        }

        /// <summary>
        /// Writes a variable on the server through the default account, as the plant or another
        /// client changes it.
        /// </summary>
        public Task Write(string variable, object value) =>
            new WebServices.RealTimeData.RealTimeDataWebClient(DefaultAccount.Authenticator, DefaultAccount.RegistryService)
                .WriteVariables(new[] { variable }, new[] { value }, default);

        /// <summary>
        /// Runs code on the app's main thread, as the app's own UI code runs.
        /// </summary>
        public static Task OnMain(Action action) => Forms.RunOnMainThread(() => { action(); return Task.CompletedTask; });

        public static Task OnMain(Func<Task> action) => Forms.RunOnMainThread(action);

        public static async Task<T> OnMain<T>(Func<Task<T>> action)
        {
            var result = default(T);
            await Forms.RunOnMainThread(async () => result = await action());
            return result;
        }

        /// <summary>
        /// Runs an action answering the app's yes/no questions (the stand-in platform answers no).
        /// </summary>
        public static async Task Answering(bool yes, Func<Task> action)
        {
            void Answer(bool answer)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName);
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (p, a) => a.SetResult(answer));
            }
            Answer(yes);
            try
            {
                await OnMain(action);
                await OnMain(() => { });
            }
            finally
            {
                Answer(false);
            }
        }

        /// <summary>
        /// Waits until the app has done what the condition looks for (the app works in the
        /// background, as on a phone); fails when it never does.
        /// </summary>
        public static async Task WaitFor(Func<bool> condition, string what = null)
        {
            for (var i = 0; i < 300; i++)
            {
                if (await OnMain(() => Task.FromResult(condition())))
                    return;
                await Task.Delay(100);
            }
            throw new TimeoutException("The app never got there: " + (what ?? "condition"));
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
