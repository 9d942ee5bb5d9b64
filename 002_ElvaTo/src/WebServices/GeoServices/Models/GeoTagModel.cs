/*
 * Holds a tag's identity and its last reading; derived properties scale the distance and decide
 * whether the position counts as GPS.
 */
using System;

namespace ElvaTo.WebServices.GeoServices.Models
{
    public class GeoTagModel
    {
        #region Properties

        public string Name { get; set; }

        public string PhysicalID { get; set; }

        public string Description { get; set; }

        public string DescriptionLang0 { get; set; }
        public string DescriptionLang1 { get; set; }

        public double RSSIMultiplier { get; set; }

        public double BatteryLevel { get; set; }

        public double Distance { get; set; }

        /// <summary>
        /// A multiplier below 0.00001, including zero or a negative value, leaves Distance
        /// unscaled; for example, Distance 4 with multiplier 1.5 gives 6.
        /// </summary>
        public double AdjustedDistance => !(RSSIMultiplier < 0.00001) ? Distance * RSSIMultiplier : Distance;

        /// <summary>
        /// NaN coordinates, or a position of (0, 0), count as no GPS fix.
        /// </summary>
        public bool IsGps => !double.IsNaN(Latitude) &&
            !double.IsNaN(Longitude) &&
            (Math.Abs(Latitude) > 0.00001 || Math.Abs(Longitude) > 0.00001);

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public DateTimeOffset? LastScan { get; set; }

        #endregion Properties
    }
}
