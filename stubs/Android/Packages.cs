// Stand-in for the Android halves of packages not served here (Xamarin.Essentials, Plugin.CurrentActivity, Plugin.Permissions,
// ZXing.Net.Mobile, FFImageLoading.Forms, CarouselView.FormsPlugin, OxyPlot.Xamarin.Forms): called members only.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext => Application.Context;
        public static void Init(Activity activity, Bundle bundle) { }
        // Permissions are granted without asking, so no request is ever pending.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        Context AppContext { get; }
        void Init(Application application);
    }
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
    // The activity last created or resumed in this process.
    class CurrentActivityImplementation : ICurrentActivity
    {
        Application app;
        public Activity Activity => Application.CurrentActivity;
        public Context AppContext => app ?? Application.Context;
        public void Init(Application application) => app = application;
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
        // Permissions are granted without asking, so no request is ever pending.
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform { public static void Init() { } }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace ZXing.Mobile
{
    // No camera here: a scan ends as cancelled (null).
    public class MobileBarcodeScanner
    {
        public static void Initialize(Application app) { }
        public Task<Result> Scan(MobileBarcodeScanningOptions options) => Task.FromResult<Result>(null);
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
        public static void InitImageViewHandler() { }
    }
}

namespace CarouselView.FormsPlugin.Droid
{
    public static class CarouselViewRenderer { public static void Init() { } }
}

namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public static class PlotViewRenderer { public static void Init() { } }
}
