using System;
using Android.App;
using Android.Content;
using Android.OS;
using Garlatia;
using ElvaTo.Core;
using ElvaTo.Lib.Droid.Dependencies;
using ElvaTo.Lib.Droid.Helpers;
using Messager = Net.Shared.Helpers.Messager;

namespace Garlatia.Droid
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] {"android.intent.action.BOOT_COMPLETED"})]
    public class BootReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "android.intent.action.BOOT_COMPLETED")
                try
                {
                    Messager.LogInfo("[BOOTRECEIVER]", "Garlatia BootReceiver: OnReceive");
                    // A boot broadcast runs without MainActivity.OnCreate, so Forms and configuration
                    // are set up here first. Passing onBoot as true lets configuration keep the alarm
                    // service off at boot.
                    Xamarin.Forms.Forms.Init(context, null);
                    MainActivity.InitAppParameters(new AppInitializer());
                    await MainActivity.StartServices(context, true);
                }
                catch (Exception ex)
                {
                    Messager.LogError("[BOOTRECEIVER]", ex.Message);
                }
        }
    }
}
