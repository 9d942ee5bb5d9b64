/*
 * Registers an Android service that hosts AlarmingBackgroundService through the shared native
 * background-service base.
 */
using Android.App;
using ElvaTo.Alarming.Inbox.Dependencies;

namespace ElvaTo.Lib.Droid.Helpers
{
    [Service]
    public class AlarmingBackgroundServiceWrapper : NativeBackgroundServiceBase<AlarmingBackgroundService>
    {
    }
}
