using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ElvaTo.ApplicationMenu;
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

        private static bool IsRunning<T>() =>
            ((ActivityManager)Application.Context.GetSystemService(Context.ActivityService))
                .GetRunningServices(100).Any(s => s.Service.ClassName == typeof(T).FullName);

        private static MenuContentPage Menu => (Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers)?.Flyout as MenuContentPage;

        [Fact]
        public async Task StartShowsTheMenuConnectsTheDefaultAccountAndRunsTheServices()
        {
            Assert.True(_app.DefaultAccount.IsActive);
            await WaitFor(() => Menu?.MenuItems.Any(m => m.AppPage == ApplicationPages.AlarmingInbox) == true, "menu");
            var pages = await OnMain(() => Task.FromResult(Menu.MenuItems.Select(m => m.AppPage).ToList()));
            Assert.Contains(ApplicationPages.Messages, pages);
            Assert.Contains(ApplicationPages.Garlatia, pages);
            Assert.DoesNotContain(ApplicationPages.Configuration, pages);
            await WaitFor(() => IsRunning<MessagingBackgroundServiceWrapper>() && IsRunning<MessagingDataUploadServiceWrapper>()
                && IsRunning<MessagingDataBackgroundServiceWrapper>() && IsRunning<AlarmingBackgroundServiceWrapper>()
                && IsRunning<TrackingForegroundServiceWrapper>(), "services");
        }

        [Fact]
        public async Task BootStartsTheAlarmServiceOnlyWhenAskedTo()
        {
            var context = Application.Context;
            var boot = new Intent("android.intent.action.BOOT_COMPLETED");
            foreach (var onBoot in new[] { false, true })
            {
                // Tracking starts last, after the alarm service's turn.
                await OnMain(() =>
                {
                    context.StopService(new Intent(context, typeof(AlarmingBackgroundServiceWrapper)));
                    context.StopService(new Intent(context, typeof(TrackingForegroundServiceWrapper)));
                });
                await WaitFor(() => !IsRunning<AlarmingBackgroundServiceWrapper>() && !IsRunning<TrackingForegroundServiceWrapper>(), "services stopped");
                ElvaTo.Core.AppConfiguration.Config.AlarmNotificationsOnBoot = onBoot;
                await OnMain(() => new BootReceiver().OnReceive(context, boot));
                await WaitFor(() => IsRunning<TrackingForegroundServiceWrapper>(), "tracking started at boot");
                await OnMain(() => { });
                Assert.Equal(onBoot, IsRunning<AlarmingBackgroundServiceWrapper>());
            }
        }
    }
}
