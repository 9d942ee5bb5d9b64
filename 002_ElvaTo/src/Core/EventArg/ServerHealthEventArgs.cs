/*
 * Event data raised by ServerHealthManager for each status report. It gives the server, the
 * feature and the status text, and Changed tells whether the feature's accessibility flipped.
 */
using System;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Models;

namespace ElvaTo.Core.EventArg
{
    public class ServerHealthEventArgs : System.EventArgs
    {
        public bool Changed { get; set; }
        public TaldaTec Server { get; set; }
        public string Status { get; set; }
        public string Feature { get; set; }

        /// <summary>
        /// A null or empty Feature marks a server-wide report, so every Is...Update property below
        /// is true for it; otherwise only the property matching the feature label is true.
        /// </summary>
        public bool IsTrackingUpdate => Feature == ServerHealthManager.Features.Tracking || string.IsNullOrEmpty(Feature);
        public bool IsGeolocationUpdate => Feature == ServerHealthManager.Features.Geolocation || string.IsNullOrEmpty(Feature);
        public bool IsAlarmingUpdate => Feature == ServerHealthManager.Features.Alarming || string.IsNullOrEmpty(Feature);
        public bool IsMessagingUpdate => Feature == ServerHealthManager.Features.Messaging || string.IsNullOrEmpty(Feature);
        public bool IsRealTimeDataUpdate => Feature == ServerHealthManager.Features.RealTimeData || string.IsNullOrEmpty(Feature);
        public bool IsHistoricalDataUpdate => Feature == ServerHealthManager.Features.HistoricalData || string.IsNullOrEmpty(Feature);
        public bool IsGraphicalDataUpdate => Feature == ServerHealthManager.Features.GraphicalData || string.IsNullOrEmpty(Feature);
    }
}
