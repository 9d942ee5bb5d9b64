/*
 * Turns Android BLE scan callbacks into .NET events. Batched results are sent one at a time
 * through the same ScanResult event, so subscribers cannot tell a batch from a single result.
 */
using Android.Bluetooth.LE;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaTo.Lib.Droid.Helpers.BLE
{
    public class BluetoothScanCallback : ScanCallback
    {
        public event EventHandler<ScanResult> ScanResult;
        public event EventHandler<ScanFailure> ScanFailure;

        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result);
            ScanResult?.Invoke(this, result);
        }

        public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
        {
            base.OnScanFailed(errorCode);
            ScanFailure?.Invoke(this, errorCode);
        }

        public override void OnBatchScanResults(IList<ScanResult>? results)
        {
            // A null batch produces no events.
            var q = results?.ToList() ?? Enumerable.Empty<ScanResult>();

            foreach (var r in q)
            {
                ScanResult?.Invoke(this, r);
            }
        }
    }
}
