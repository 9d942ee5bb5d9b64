// Stand-in for Plugin.DeviceInfo, Plugin.Connectivity, Plugin.Media and Plugin.Geolocator (not served by NuGet): called members only.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator.Abstractions;
using Plugin.Media.Abstractions;

namespace Plugin.DeviceInfo
{
    /// <summary>
    /// Imitates the device-info, connectivity, media and geolocation plugins for a desktop host.
    /// The device is described by the machine name and the OS version. The network always reports
    /// connected. There is no camera, and photo and video picks read the gallery folder through the
    /// shared Essentials folder helper. The locator reports no GPS, faults every position request
    /// and never starts listening.
    /// </summary>
    public static class CrossDeviceInfo
    {
        public static bool IsSupported => true;
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string Id => Environment.MachineName;
        /// <summary>
        /// Manufacturer and Model are fixed strings and Version is the host OS version in this
        /// stub, unlike the plugin, which reports the phone's own values.
        /// </summary>
        public string Manufacturer => "Generic";
        public string Model => "Phone";
        public string Version => Environment.OSVersion.Version.ToString();
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs { }
    public class ConnectivityTypeChangedEventArgs : EventArgs { }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    // The machine stays connected, so the change events are never raised.
    public class ConnectivityImplementation
    {
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
        public bool IsConnected => true;
    }
}

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear, Front }
    public enum PhotoSize { Small, Medium, Large, Full }
    public enum VideoQuality { Low, Medium, High }

    public class StoreCameraMediaOptions
    {
        public bool? AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveToAlbum { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public VideoQuality Quality { get; set; }
        public TimeSpan DesiredLength { get; set; }
    }

    // The plugin's MediaFile, renamed: callers import Messaging.Shared.Models.MediaFile beside this namespace.
    public class MediaFileResult
    {
        public MediaFileResult(string path) => Path = path;
        public string Path { get; }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    // No camera here. The gallery is the folder "gallery" of the app's data folder: a pick takes its
    // newest picture (or video), and ends as cancelled (null) when it has none.
    public class MediaImplementation
    {
        public bool IsCameraAvailable => false;
        public bool IsTakePhotoSupported => false;
        public bool IsTakeVideoSupported => false;
        public bool IsPickPhotoSupported => true;
        public bool IsPickVideoSupported => true;

        public Task<MediaFileResult> TakePhotoAsync(StoreCameraMediaOptions options) => None;
        public Task<MediaFileResult> TakeVideoAsync(StoreVideoOptions options) => None;
        public Task<MediaFileResult> PickPhotoAsync() => Pick(".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic");
        public Task<MediaFileResult> PickVideoAsync() => Pick(".mp4", ".3gp", ".mov", ".webm", ".mkv");

        static Task<MediaFileResult> None => Task.FromResult<MediaFileResult>(null);
        static Task<MediaFileResult> Pick(params string[] extensions) =>
            Xamarin.Essentials.HomeFolder.Newest("gallery", extensions) is string path ? Task.FromResult(new MediaFileResult(path)) : None;
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;
        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) => Error = error;
        public GeolocationError Error { get; }
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    // This machine has no GPS: the locator is unavailable, never listens and has no position to give.
    public class GeolocatorImplementation : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening => false;
        public bool IsGeolocationAvailable => false;
        public bool IsGeolocationEnabled => false;
        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
            Task.FromException<Position>(new NotSupportedException("No GPS on this machine"));

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null) => Task.FromResult(false);

        public Task<bool> StopListeningAsync() => Task.FromResult(true);
    }
}
