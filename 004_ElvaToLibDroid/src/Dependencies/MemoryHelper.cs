/*
 * Reads the Java runtime's heap figures for the process. It either logs how much of the maximum
 * heap is in use or returns the maximum, free and total values in a MemoryInfo.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Util;
using Java.Lang;
using ElvaTo.MemoryUsage;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class MemoryHelper
    {
        public static void MemoryCheck(Context context)
        {

            long max = Runtime.GetRuntime().MaxMemory();
            long free = Runtime.GetRuntime().FreeMemory();
            // used is a fraction of max, not a percentage: with max 256 MB and free 64 MB it is
            // 192/256 = 0.75.
            double used = (double)(max-free) / (double)max;
            Log.Debug("[SV]", string.Format("Free memory {0} out of {1}. Used: {2}%", free, max, used));
        }

        public static long GetFreeMemory(Context context)
        {
            return Runtime.GetRuntime().FreeMemory();
        }

        public static MemoryInfo GetMemoryInfo(Context context)
        {
            return new MemoryInfo{ 
                MaxMemory = Runtime.GetRuntime().MaxMemory(), 
                FreeMemory = Runtime.GetRuntime().FreeMemory(), 
                TotalMemory = Runtime.GetRuntime().TotalMemory()
            };
        }
    }
}
