/*
 * Describes one detected Wi-Fi network as a temporary object. It exposes a fixed image and a
 * summary line, and it takes its expiry from endpoint or app configuration, multiplied by 1000.
 */
using ElvaTo.Core;
using ElvaTo.Core.Converters;
using ElvaTo.Garlatia;
using ElvaTo.Garlatia.Models;

namespace ElvaTo.Models
{
    public class WiFiModel : TemporaryObject
    {
        public override string Image
        {
            get { return "wifi.png"; }
        }

        public string Ssid { get; set; }
        public string OperatorFriendlyName { get; set; }
        public int ChannelWidth { get; set; }
        public int Frequency { get; set; }
        public override string Info => $"{Ssid} - {Distance} ({OperatorFriendlyName}, Ch={ChannelWidth}, Fr={Frequency})";

        public WiFiModel(string id) : base(id)
        {
        }

        internal override double GetExpirationPeriod(string endpoint)
        {
            // Example: a remanence value of 30 for the endpoint gives 30000.
            return GeoTagsConfigurationModel.RemanenceWiFis(endpoint) * 1000d;
        }

        internal override double GetCustomExpirationPeriod()
        {
            return AppConfiguration.Config.ExpirationPeriodWifis * 1000;
        }

        public override void Update(TemporaryObject gt)
        {
            // The base update runs first. The Wi-Fi fields, including Distance, are copied only
            // when the source is also a WiFiModel; otherwise only the base update applies.
            base.Update(gt);
            var other = gt as WiFiModel;
            if (other == null)
                return;
            Ssid = other.Ssid;
            OperatorFriendlyName = other.OperatorFriendlyName;
            ChannelWidth = other.ChannelWidth;
            Frequency = other.Frequency;
            Distance = other.Distance;
        }

        public override TemporaryObject Clone()
        {
            // The clone keeps the same PhysicalID, so the comparer treats it as equal to the
            // original.
            return CopyTo(new WiFiModel(PhysicalID));
        }

        protected override TemporaryObject CopyTo(TemporaryObject obj)
        {
            var model = obj as WiFiModel;
            if (model != null)
                model.Ssid = Ssid;
            if (model != null) model.OperatorFriendlyName = OperatorFriendlyName;
            if (model != null) model.ChannelWidth = ChannelWidth;
            if (model != null) model.Frequency = Frequency;
            // The Wi-Fi fields are set before the base copy runs on the same target.
            return base.CopyTo(model);
        }
    }
}
