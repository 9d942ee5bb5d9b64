namespace ElvaTo.Models
{
    using Garlatia.Models;
    using Net.Shared.Helpers;
    using System;
    using Core;
    using Resources;
    using Misc = Net.Shared.Helpers.Misc;

    /// <summary>
    /// Gps tag model
    /// </summary>
    public class GpsModel : TemporaryObject
    {
        /// <summary>
        /// Shared instance that can be used as a prototype or type marker; it is built once with
        /// the same GPS tag label as any other instance.
        /// </summary>
        internal static readonly GpsModel Instance = new GpsModel();

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public override string Image { get { return "gpstag.png"; } }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the altitude.
        /// </summary>
        /// <value>The altitude.</value>
        public double Altitude { get; set; }

        /// <summary>
        /// Gets or sets the vertical accuracy.
        /// </summary>
        /// <value>The vertical accuracy.</value>
        public double VerticalAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the horizontal accuracy.
        /// </summary>
        /// <value>The horizontal accuracy.</value>
        public double HorizontalAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the bearing.
        /// </summary>
        /// <value>The bearing.</value>
        public double Bearing { get; set; }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>The speed.</value>
        public double Speed { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public DateTime Time { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ElvaTo.Models.GpsModel"></see> class.
        /// </summary>
        public GpsModel() : base(AppResources.LabelGpsTagID) { }

        /// <inheritdoc />
        /// <summary>
        /// Gets the expiration period.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>System.Double.</returns>
        internal override double GetExpirationPeriod(string endpoint) { return GeoTagsConfigurationModel.RemanenceGPS(endpoint) * 1000.0; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the custom expiration period.
        /// </summary>
        /// <returns>System.Double.</returns>
        internal override double GetCustomExpirationPeriod() { return AppConfiguration.Config.ExpirationPeriodGps * 1000; }

        /// <inheritdoc />
        /// <summary>
        /// Updates the specified <see cref="T:ElvaTo.Models.TemporaryObject"></see>.
        /// </summary>
        /// <param name="gt">The gt.</param>
        public override void Update(TemporaryObject gt)
        {
            // The base update runs first for every object, so its shared fields are copied even
            // when the source is not a GpsModel.
            base.Update(gt);
            var tagModel = gt as GpsModel;
            // A source of another tag type only updates the base fields; the GPS readings here are
            // left unchanged.
            if (tagModel == null) return;
            Latitude = tagModel.Latitude;
            Longitude = tagModel.Longitude;
            Altitude = tagModel.Altitude;
            VerticalAccuracy = tagModel.VerticalAccuracy;
            HorizontalAccuracy = tagModel.HorizontalAccuracy;
            // Distance is copied here but not in CopyTo, so an update carries it over while a
            // clone gets only what the base copy sets.
            Distance = tagModel.Distance;
            Bearing = tagModel.Bearing;
            Speed = tagModel.Speed;
            Time = tagModel.Time;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <value>The information.</value>
        public override string Info
        {
            // An altitude that is NaN or within a millionth of zero is treated as unknown, so only
            // latitude and longitude are shown.
            get
            {
                // For example, an altitude of 0.0000005 gives the short text and 12.5 gives the
                // full text with three values.
                if (!double.IsNaN(Altitude) && Math.Abs(Altitude) >= 0.000001)
                    return Misc.TryFormat(AppResources.LabelGpsDetailsDescriptionFull, Latitude, Longitude, Altitude);
                return Misc.TryFormat(AppResources.LabelGpsDetailsDescription, Latitude, Longitude);
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="obj">The object.</param>
        protected override TemporaryObject CopyTo(TemporaryObject obj)
        {
            // A target that is not a GpsModel gets no GPS fields, but it is still passed to the
            // base copy so the shared fields are set.
            var result = obj as GpsModel;
            if (result != null)
            {
                result.Latitude = Latitude;
                result.Longitude = Longitude;
                result.Altitude = Altitude;
                result.VerticalAccuracy = VerticalAccuracy;
                result.HorizontalAccuracy = HorizontalAccuracy;
                result.Bearing = Bearing;
                result.Speed = Speed;
                result.Time = Time;
            }

            // The base copy runs last and returns the same target, so Clone hands back a fully
            // filled object.
            return base.CopyTo(result);
        }

        /// <inheritdoc />
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>TemporaryObject.</returns>
        public override TemporaryObject Clone()
        {
            // A fresh GpsModel gets the GPS tag label as its identifier, and CopyTo then fills in
            // every reading.
            return CopyTo(new GpsModel());
        }
    }
}
