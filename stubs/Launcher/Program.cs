// The start: what Android does when the app is launched, and nothing more. It makes the app's
// [Application] class and calls OnCreate, makes the MainLauncher activity with the launch intent
// and calls OnCreate then OnResume, keeps running while the background services poll, and on
// Enter calls OnPause then OnDestroy. Its argument names the managed-configuration settings file.
// With --boot first, it does what Android does at boot instead: it makes the app's [Application]
// class and calls OnCreate, hands BootReceiver a BOOT_COMPLETED intent, and keeps running until Enter.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Garlatia.Droid;
using Xamarin.Forms;

var boot = args.FirstOrDefault() == "--boot";
if (boot)
    args = args[1..];
if (args.Length > 0)
    RestrictionsManager.SettingsFile = args[0];

MainActivity activity = null;
await Forms.RunOnMainThread(() =>
{
    var application = new MainApplication();
    application.OnCreate();
    if (boot)
    {
        new BootReceiver().OnReceive(application, new Intent("android.intent.action.BOOT_COMPLETED"));
        return Task.CompletedTask;
    }
    activity = new MainActivity { Intent = new Intent(Intent.ActionMain) };
    activity.PerformCreate(null);
    activity.PerformResume();
    return Task.CompletedTask;
});

Console.WriteLine(boot ? "Booted. Press Enter to stop." : "App started. Press Enter to close it.");
if (Console.ReadLine() == null)
    await Task.Delay(Timeout.Infinite);
if (boot)
    return;

await Forms.RunOnMainThread(() =>
{
    activity.PerformPause();
    activity.PerformDestroy();
    return Task.CompletedTask;
});
