// Stand-in for ZXing.Net.Mobile and ZXing.Net.Mobile.Forms (not served by NuGet), over the real ZXing.Net: called members only.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? TryHarder { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    // This machine has no camera: the view scans nothing, so OnScanResult is never raised and there is no torch.
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();
        public bool IsScanning { get; set; }

        public void ToggleTorch() { }
    }
}
