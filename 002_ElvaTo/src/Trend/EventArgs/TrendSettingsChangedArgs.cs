/*
 * Carries a trend's Y-axis mode and its maximum and minimum scale to event handlers.
 */
using ElvaTo.Trend.Models;
using System;

namespace ElvaTo.Trend.EventArgs
{
    public class TrendSettingsChangedArgs : System.EventArgs
    {
        public TrendAreaY.Modes Mode { get; set; }

        public double MaximumScale { get; set; }
        public double MinimumScale { get; set; }
    }
}
