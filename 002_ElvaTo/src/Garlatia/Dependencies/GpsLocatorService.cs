/*
 * Connects the process-wide Plugin.Geolocator instance to GarlatiaEnvironment. The constructor
 * subscribes to position changes, position errors and the environment's TagExpired event. Each
 * fix, whether pushed while listening or pulled by ReadCurrentLocation, is turned into a GpsModel
 * and passed to ScheduleTagsDetected. RequestUpdates restarts listening with a 1 s interval and 0
 * m distance, and RemoveUpdates stops it. Dispose only detaches the handlers. Failures are logged,
 * not thrown.
 */
#region Using

using System;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Models;
#endregion


namespace ElvaTo.Garlatia.Dependencies
{
    public class GpsLocatorService :IDisposable
    {
        public const String TAG = "[GPSLOCATORSERVICE]";
        private GarlatiaEnvironment mEnvironment;

        /// <summary>
        /// Static, so every instance and the static IsAvailable/IsWorking properties share it; each
        /// constructor reassigns it and adds another set of handlers.
        /// </summary>
        private static IGeolocator locator;

        


        public static bool IsAvailable
        {
            get
            {
                // False until some constructor has assigned the locator.
                return locator != null &&  locator.IsGeolocationAvailable && locator.IsGeolocationEnabled;
            }
        }

        public static bool IsWorking
        {
            get
            {
                // Same as IsAvailable, but it also requires an active listener from
                // RequestUpdates.
                return locator != null && locator.IsGeolocationAvailable && locator.IsGeolocationEnabled && locator.IsListening;
            }
        }
        public GpsLocatorService()
        {
            // If Kernel.Get throws, the locator is already assigned but no handler has been
            // attached yet; the error is only logged.
            try
            {
                locator = CrossGeolocator.Current;
                mEnvironment = Kernel.Get<GarlatiaEnvironment>(true);
                mEnvironment.TagExpired += MEnvironment_TagExpired;
                locator.PositionChanged += MLocator_PositionChanged;
                locator.PositionError += MLocator_PositionError; ;
            }
            catch (Exception e)
            {
                Messager.LogError(TAG, e.Message);

            }
        }

        private void MEnvironment_TagExpired(object sender, TemporaryObject e)
        {
            if (e is GpsModel)
            {

                // Only GPS tags trigger a refresh. The read runs on whatever GpsLocatorService the
                // Kernel returns, not necessarily this one, and its Task is not awaited.
                Kernel.Get<GpsLocatorService>()?.ReadCurrentLocation();
            }
        }

        private void MLocator_PositionError(object sender, PositionErrorEventArgs e)
        {
            // After a position error, a one-off read is attempted so that a fix can still reach
            // the environment.
            ReadCurrentLocation().SilentRun();
            Messager.LogDebug(TAG, "MLocator_PositionError:" + e.Error.ToString());
        }

        private void MLocator_PositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                Messager.LogTrace(TAG, $"MLocator_PositionChanged");
                // Distance is filled from Accuracy, the same value as HorizontalAccuracy, and Time
                // is converted to local time.
                mEnvironment?.ScheduleTagsDetected(new GpsModel()
                {
                    Latitude = e.Position.Latitude,
                    Longitude = e.Position.Longitude,
                    Altitude = e.Position.Altitude,
                    HorizontalAccuracy = e.Position.Accuracy,
                    VerticalAccuracy = e.Position.AltitudeAccuracy,
                    Distance = e.Position.Accuracy,
                    Bearing = e.Position.Heading,
                    Speed = e.Position.Speed,
                    Time = e.Position.Timestamp.LocalDateTime,

                });
            }
            catch (Exception g)
            {
                Messager.LogWarn(TAG, "MLocator_PositionChanged error: " + g.Message);
            }
        }
        /// <summary>
        /// Used both as the minimum listening interval and as the timeout for a single
        /// GetPositionAsync read.
        /// </summary>
        private const int LocationInterval = 1000; // In milliseconds
        private const double LocationDistance = 0; //In meters



        /// <summary>
        /// async void, so callers cannot await it or observe failures; every exception ends in the
        /// catch below.
        /// </summary>
        public async void RequestUpdates()
        {

            try
            {
                // Any running listener is stopped first so the new settings take effect.
                if (locator.IsListening)
                {
                    //cancel previous listener
                    await locator.StopListeningAsync();
                }
                //request listener
                if (locator.IsGeolocationAvailable)
                {
                    // On iOS, listening starts even when IsGeolocationEnabled is false, provided
                    // geolocation is available.
                    if (Device.RuntimePlatform == Device.iOS || locator.IsGeolocationEnabled)
                    { 
                        Messager.LogDebug(TAG, $"RequestUpdates");
                        // The plugin takes DesiredAccuracy in metres.
                        locator.DesiredAccuracy = 25;
                        // Heading is not requested, and updates continue in the background with no
                        // automatic pause.
                        bool ret = await locator.StartListeningAsync(TimeSpan.FromMilliseconds(LocationInterval), LocationDistance, false,
                    new ListenerSettings
                    {
                        AllowBackgroundUpdates = true,
                        PauseLocationUpdatesAutomatically = false
                    }
               );
                        Messager.LogInfo(TAG, $"RequestUpdates: {ret}");
                    }
                    
                }
            }
            catch (Exception e)
            {
                Messager.LogWarn(TAG, "Fail to request location update, ignore : " + e.Message);
            }
        }

        /// <summary>
        /// Force read the current location
        /// </summary>
        public async System.Threading.Tasks.Task ReadCurrentLocation()
        {
            try
            {
                // If locator is null the awaited value is null, and the resulting
                // NullReferenceException ends in the catch below.
                var pos = await locator?.GetPositionAsync(TimeSpan.FromMilliseconds(LocationInterval), includeHeading: false);
                // The pulled fix goes through the same handler as pushed fixes, so both paths
                // produce identical GpsModel objects.
                MLocator_PositionChanged(this, new PositionEventArgs(pos));
            }
            catch (Exception e)
            {
                Messager.LogWarn(TAG, "Fail to read current location : " + e.Message);
            }
        }

        /// <summary>
        /// async void, like RequestUpdates; it does nothing when no listener is active.
        /// </summary>
        public async void RemoveUpdates()
        {
            try
            {
                if (locator.IsListening)
                {
                    bool ret = await locator.StopListeningAsync();
                    Messager.LogInfo(TAG, $"StopListeningAsync: {ret}");
                }
            }
            catch (Exception e)
            {
                Messager.LogError(TAG, "Fail to remove updates, ignore : " + e.Message);
            }
        }

     

        /// <summary>
        /// Listening is not stopped here, and the static locator stays assigned for other
        /// instances.
        /// </summary>
        public void Dispose()
        {
            locator.PositionChanged -= MLocator_PositionChanged;
            locator.PositionError -= MLocator_PositionError;
            mEnvironment.TagExpired -= MEnvironment_TagExpired;

        }
    }
}
