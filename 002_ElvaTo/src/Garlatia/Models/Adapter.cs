using Net.Shared.Property;

namespace ElvaTo.Models
{
    /// <summary>
    /// A tag-detecting device feature (BLE, NFC, Wi-Fi, QR, GPS) and whether it is usable now.
    /// </summary>
    public class Adapter
    {
        public string Name { get; }
        public string Image { get; }
        public ValueProperty<bool> Enabled { get; } = new ValueProperty<bool>();

        public Adapter(string name, string image)
        {
            Name = name;
            Image = image;
        }
    }
}
