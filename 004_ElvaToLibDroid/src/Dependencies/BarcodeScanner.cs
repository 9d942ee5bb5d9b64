/*
 * Opens the ZXing camera scanner with auto-rotation and the slower, more thorough decode mode, and
 * returns the decoded text, or null when the scan gives no result.
 */
using System;
using System.Threading.Tasks;
using ElvaTo.Interfaces.Positioning;
using ZXing;
using ZXing.Mobile;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class BarcodeScanner : IBarcodeScanner
    {
        public async Task<string> ScanQR()
        {
            Console.WriteLine("Starting QR Scanner Activity");
            var scanner = new MobileBarcodeScanner();
            return (await scanner.Scan(new MobileBarcodeScanningOptions { AutoRotate = true, TryHarder = true }))?.Text;
        }
    }
}
