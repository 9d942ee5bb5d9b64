/*
 * Exposes MemoryHelper's runtime heap figures through IMemoryService, using the application
 * context.
 */
using ElvaTo.MemoryUsage;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class MemoryService : IMemoryService
    {
        public MemoryInfo GetInfo()
        {
            return MemoryHelper.GetMemoryInfo(Android.App.Application.Context);
        }
    }
}
