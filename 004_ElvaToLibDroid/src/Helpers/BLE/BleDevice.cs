/*
 * Wraps an Android scan result with its detection time and decides whether the result is a plain
 * device or a parsed beacon. Create looks only at the first manufacturer-specific data entry and
 * hands its bytes to Beacon.Parse when IsBeaconPacket accepts them.
 */
using Android.Bluetooth.LE;
using Android.Runtime;
using Android.OS;
using Android.Util;
using Android.Bluetooth;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaTo.Lib.Droid.Helpers.BLE {
    public class BleDevice {
        public ScanResult ScanResult { get; }

        public DateTime Detected { get; set; }

        protected BleDevice() {
            // Detected records local time.
            Detected = DateTime.Now;
        }

        protected BleDevice(ScanResult scan) {
            ScanResult = scan;
            Detected = DateTime.Now;
        }

        public static BleDevice Create(ScanResult e) {
            var device = e.ScanRecord?.ManufacturerSpecificData;
            if (device == null || device.Size() == 0) {
                return new BleDevice(e);
            }

            // Only the first manufacturer key is examined, and key 0 falls back to a plain device.
            var k = (ushort)device.KeyAt(0);
            if (k == 0) {
                return new BleDevice(e);
            }

            var bytes = e.ScanRecord?.GetManufacturerSpecificData(k);
            if (IsBeaconPacket(bytes)) {
                var beacon = Beacon.Parse(bytes, e.Rssi);
                return beacon;
            }

            return new BleDevice(e);
        }

        private static Guid ToDeviceId(string address) {
            var newGuid = new byte[16];
            var mac = address.Replace(":", "");
            var addressBytes = Enumerable.Range(0, mac.Length)
               .Where(x => x % 2 == 0)
               .Select(x => Convert.ToByte(mac.Substring(x, 2), 16))
               .ToArray();

            addressBytes.CopyTo(newGuid, 10);

            return new Guid(newGuid);
        }

        /// <summary>
        /// Accepts 23 or 24 bytes whose first two bytes are 0x02 0x15, the same type code that
        /// BEACON_LAYOUT matches; null and any other data are rejected.
        /// </summary>
        public static bool IsBeaconPacket(byte[] data) {
            if (data == null)
                return false;

            if (data.Length < 23)
                return false;

            if (data.Length > 24) {
                return false;
            }

            if (data[0] != 0x02 || data[1] != 0x15)
                return false;

            return true;
        }
    }
}
