using System.Reflection;
using Xamarin.Forms;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Image sources for the images embedded in the app.
    /// </summary>
    public static class ImageHelper
    {
        public static ImageSource FromEmbeddedResource(string resource, Assembly assembly = null)
        {
            return ImageSource.FromResource(resource, assembly ?? typeof(ImageHelper).GetTypeInfo().Assembly);
        }

        /// <summary>
        /// The same image, for views that load through the image cache.
        /// </summary>
        public static ImageSource FromFFEmbeddedResource(string resource, Assembly assembly = null)
        {
            return FromEmbeddedResource(resource, assembly);
        }
    }

    /// <summary>
    /// A stream image source with a key naming the image it loads.
    /// </summary>
    public class CustomStreamImageSource : StreamImageSource
    {
        public string Key { get; set; }
    }
}
