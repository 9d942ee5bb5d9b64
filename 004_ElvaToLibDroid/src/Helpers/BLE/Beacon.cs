/*
 * Decodes a BLE advertisement byte array into a Beacon with UUID, major, minor and RSSI, plus two
 * distance estimates. Parse reads fixed offsets, then passes the signed TX power byte and the RSSI
 * to CalculateAccuracy and CalculateProximity.
 */
using System;
using System.Linq;

namespace ElvaTo.Lib.Droid.Helpers.BLE
{
    public class Beacon : BleDevice
    {
        public Guid Uuid { get; }
        public ushort? Major { get; }
        public ushort? Minor { get; }

        public double Accuracy { get; }
        public int Rssi { get; }
        public double Distance { get; }

        public string Name { get; internal set; }

        public Beacon(Guid uuid, ushort? major, ushort? minor, int rssi, double accuracy, double distance)
        {
            Uuid = uuid;
            Major = major;
            Minor = minor;
            Accuracy = accuracy;
            Rssi = rssi;
            Distance = distance;
        }

        /// <summary>
        /// Needs at least 23 bytes: UUID at offsets 2 to 17, major at 18-19, minor at 20-21, TX
        /// power at 22. Each two-byte pair is reversed so the first byte becomes the high byte on a
        /// little-endian machine. Shorter input throws.
        /// </summary>
        public static Beacon Parse(byte[] data, int rssi)
        {
            //Uuid (16 bytes)
            var uuidBytes = BitConverter.ToString(data, 2, 16).Replace("-", string.Empty);
            var uuid = new Guid(uuidBytes);

            //Major
            var major = BitConverter.ToUInt16(data.Skip(18).Take(2).Reverse().ToArray(), 0);
            //Minor
            var minor = BitConverter.ToUInt16(data.Skip(20).Take(2).Reverse().ToArray(), 0);
            //Power calibrated to 1 meter away from device
            var txpower = (sbyte)data[22];
            //Calculate accuracy
            var accuracy = CalculateAccuracy(txpower, rssi);
            //Calculate proximity
            var distance = CalculateProximity(txpower, rssi);

            return new Beacon(uuid, major, minor, rssi, accuracy, distance);
        }

        public static double CalculateProximity(sbyte txpower, double rssi)
        {
            // Example: tx -59 and rssi -79 give 10^((-59+79)/20) = 10, and rssi equal to tx gives
            // 1.
            return Math.Pow(10d, (((int)txpower - rssi) / 20d));
        }

        public static double CalculateAccuracy(sbyte txPower, double rssi)
        {
            // Example: rssi -59 with tx -59 gives ratio 1, so 0.89976 + 0.111 = 1.01076. Rssi -30
            // gives a ratio of about 0.51, and ratio^10 is about 0.0012.
            if (rssi == 0)
            {
                return -1; // unable to determine accuracy
            }

            double ratio = rssi * 1.0 / txPower;

            if (ratio < 1.0)
            {
                return Math.Pow(ratio, 10);
            }
            
            var accuracy = (0.89976) * Math.Pow(ratio, 7.7095) + 0.111;
            return accuracy;
        }
    }
}
