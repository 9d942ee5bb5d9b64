/*
 * Names the app's counters; Alarms and Messaging take distinct bits, 1 and 2.
 */
namespace ElvaTo.Core.AppConfiguration
{
    public enum AppCounters
    {
        None = 0,
        Alarms = 1,
        Messaging = 1 << 1,
    }
}
