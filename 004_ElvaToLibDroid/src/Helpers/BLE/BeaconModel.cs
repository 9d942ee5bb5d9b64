/*
 * Describes a detected BLE beacon as a temporary object with a Bluetooth name and a distance,
 * shown with a beacon image. Its expiry periods come from configuration in seconds and are
 * returned in milliseconds. Update copies the name and the distance from another beacon; Clone
 * copies the name here and the rest through the base CopyTo.
 */
using ElvaTo.Core;
using ElvaTo.Garlatia.Models;
using ElvaTo.Models;

namespace ElvaTo.Lib.Droid.Helpers.BLE
{
    /// <summary>
    /// A detected BLE beacon as an environment tag; its id is "uuid-major-minor".
    /// </summary>
    public class BeaconModel : TemporaryObject
    {
        public override string Image => "beacon.png";

        public string BluetoothName { get; set; }

        public override string Info => $"{BluetoothName} - {Distance}";

        public BeaconModel(string id) : base(id)
        {
        }

        /// <summary>
        /// For example, a remanence of 30 for the endpoint gives 30000.
        /// </summary>
        internal override double GetExpirationPeriod(string endpoint) => GeoTagsConfigurationModel.RemanenceBeacons(endpoint) * 1000.0;

        internal override double GetCustomExpirationPeriod() => AppConfiguration.Config.ExpirationPeriodBeacons * 1000;

        public override void Update(TemporaryObject gt)
        {
            base.Update(gt);
            if (gt is BeaconModel other)
            {
                BluetoothName = other.BluetoothName;
                Distance = other.Distance;
            }
        }

        public override TemporaryObject Clone() => CopyTo(new BeaconModel(PhysicalID));

        protected override TemporaryObject CopyTo(TemporaryObject obj)
        {
            if (obj is BeaconModel model)
                model.BluetoothName = BluetoothName;
            return base.CopyTo(obj);
        }
    }
}
