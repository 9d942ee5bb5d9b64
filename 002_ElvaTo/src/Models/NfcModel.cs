namespace ElvaTo.Models
{
    using System;
    using Garlatia.Models;
    using Xamarin.Essentials;
    using Core;
    using Newtonsoft.Json;
    using SQLite;
    using Net.Shared.Helpers;
    using Resources;
    using Misc = Net.Shared.Helpers.Misc;

    /// <summary>
    /// NFC tag reading; the physical tag identifier is supplied by the caller, and its display text
    /// shows only the local time it was read.
    /// </summary>
    public class NfcModel : TemporaryObject
    {
        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public override string Image { get { return "nfctag.png"; } }

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <value>The information.</value>
        public override string Info
        {
            get
            {
                // CreatedDate is turned into local time before its time of day is taken, so the
                // text matches the clock on the device.
                return Misc.TryFormat(AppResources.LabelNfcDetailsDescription, CreatedDate.ToLocalTime().TimeOfDay);
            }
        }

        /// <summary>
        /// The tag identifier is passed straight to the base class, which stores it as PhysicalID.
        /// </summary>
        public NfcModel(string id) : base(id) { }

        /// <inheritdoc />
        /// <summary>
        /// Gets the expiration period.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>System.Double.</returns>
        internal override double GetExpirationPeriod(string endpoint) { return GeoTagsConfigurationModel.RemanenceNFCs(endpoint) * 1000.0; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the custom expiration period.
        /// </summary>
        /// <returns>System.Double.</returns>
        internal override double GetCustomExpirationPeriod() { return AppConfiguration.Config.ExpirationPeriodNfc * 1000; }

        /// <inheritdoc />
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>TemporaryObject.</returns>
        public override TemporaryObject Clone()
        {
            // The clone keeps the same PhysicalID, so the copy still refers to the same physical
            // tag.
            return CopyTo(new NfcModel(PhysicalID));
        }
    }
}
