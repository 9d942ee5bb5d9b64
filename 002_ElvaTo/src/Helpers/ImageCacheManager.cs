using System.Collections.Concurrent;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Keeps downloaded images in memory by key, for the life of the page that owns it.
    /// </summary>
    public class ImageCacheManager : System.IDisposable
    {
        private readonly ConcurrentDictionary<string, byte[]> _images = new ConcurrentDictionary<string, byte[]>();

        public byte[] Get(string key) => key != null && _images.TryGetValue(key, out var bytes) ? bytes : null;

        public void Put(string key, byte[] bytes)
        {
            if (key != null)
                _images[key] = bytes;
        }

        public void Dispose() => _images.Clear();
    }
}
