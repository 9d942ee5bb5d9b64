// Stand-in for SignaturePad.Forms (not served by NuGet): called members only.
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View
    {
        public float StrokeWidth { get; set; }
        public Color StrokeColor { get; set; }
        public string ClearText { get; set; }
        public string CaptionText { get; set; }

        // No touch input reaches the pad here, so it stays blank and, as a blank pad does, gives no image.
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true) => Task.FromResult<Stream>(null);
    }
}
