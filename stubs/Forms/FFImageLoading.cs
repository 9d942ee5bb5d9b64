// Stand-in for FFImageLoading and FFImageLoading.Forms (not served by NuGet): called members only.
using System;
using FFImageLoading.Config;

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);
        void Error(string errorMessage);
        void Error(string errorMessage, Exception ex);
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool ClearMemoryCacheOnOutOfMemory { get; set; }
        public Helpers.IMiniLogger Logger { get; set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        Configuration _config = new Configuration();

        public static ImageService Instance { get; } = new ImageService();

        public void Initialize(Configuration configuration) => _config = configuration;

        // Images load through Xamarin.Forms here, so the service holds no memory cache of its own.
        public void InvalidateMemoryCache() => _config.Logger?.Debug("Memory cache invalidated");
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
        public bool DownsampleToViewSize { get; set; }
    }
}
