/*
 * Gives the configured client display name and the current Android process id.
 */
using ElvaTo.Core;

namespace ElvaTo.Lib.Droid.Helpers
{
    public static class Misc
    {
        public static string GetAppName()
        {
            return AppConfiguration.Config.ClientDisplayName;
        }

        public static int Pid => Android.OS.Process.MyPid();
    }
}
