/*
 * Builds the Tracking v2 service addresses by appending a fixed path to the base endpoint the
 * caller passes in. Each method is a plain string join, with no state, checks or encoding.
 */
namespace ElvaTo.WebServices.GeoServices.Tracking
{
    public class TrackingRegistry
    {
        public string PingTracking(string endPoint)
        {
            return endPoint + "/Tracking/v2/Status";
        }
        public string Track(string endPoint)
        {
            return endPoint + "/Tracking/v2/Env";
        }

        public string StopTracking(string endPoint)
        {
            return endPoint + "/Tracking/v2/Env/Reset";
        }

        public string GetTrackingTags(string endPoint)
        {
            return endPoint + "/Tracking/v2/Tags";
        }

        public string GetTrackingConfiguration(string endPoint)
        {
            return endPoint + "/Tracking/v2/Configuration";
        }

    }
}
