// The start: what Android does when the app is launched, and nothing more. It makes the app's
// [Application] class and calls OnCreate, makes the MainLauncher activity with the launch intent
// and calls OnCreate then OnResume, keeps running while the background services poll, and on
// Enter calls OnPause then OnDestroy. Its argument names the managed-configuration settings file.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Garlatia.Droid;
using Xamarin.Forms;

if (args.Length > 0)
    RestrictionsManager.SettingsFile = args[0];

MainActivity activity = null;
await Forms.RunOnMainThread(() =>
{
    new MainApplication().OnCreate();
    activity = new MainActivity { Intent = new Intent(Intent.ActionMain) };
    activity.PerformCreate(null);
    activity.PerformResume();
    return Task.CompletedTask;
});

Console.WriteLine("App started. Press Enter to close it.");
if (Console.ReadLine() == null)
    await Task.Delay(Timeout.Infinite);

await Forms.RunOnMainThread(() =>
{
    activity.PerformPause();
    activity.PerformDestroy();
    return Task.CompletedTask;
});
