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
    /// QrCode tag model
    /// </summary>
    public class QrCodeModel : TemporaryObject
    {
        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public override string Image { get { return "qrtag.png"; } }

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <value>The information.</value>
        public override string Info
        {
            // Only the local time of day of the scan is shown, with no date, so two scans on
            // different days display the same way.
            get
            {
                // CreatedDate is turned into local time first, so the text matches the clock on
                // the device.
                return Misc.TryFormat(AppResources.LabelQrDetailsDescription, CreatedDate.ToLocalTime().TimeOfDay);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ElvaTo.Models.QrCodeModel"></see> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public QrCodeModel(string id) : base(id) {}

        /// <inheritdoc />
        /// <summary>
        /// Gets the expiration period.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>System.Double.</returns>
        internal override double GetExpirationPeriod(string endpoint) { return GeoTagsConfigurationModel.RemanenceQRCodes(endpoint) * 1000.0; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the custom expiration period.
        /// </summary>
        /// <returns>System.Double.</returns>
        internal override double GetCustomExpirationPeriod() { return AppConfiguration.Config.ExpirationPeriodQrCodes * 1000; }

        /// <inheritdoc />
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>TemporaryObject.</returns>
        public override TemporaryObject Clone()
        {
            // The clone is built with the same PhysicalID, and CopyTo then copies the base fields
            // onto it.
            return CopyTo(new QrCodeModel(PhysicalID));
        }
    }
}
