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
