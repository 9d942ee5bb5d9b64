using System.Threading.Tasks;

namespace ElvaTo.Interfaces.Positioning
{
    /// <summary>
    /// Reads a QR code with the camera.
    /// </summary>
    public interface IBarcodeScanner
    {
        /// <summary>
        /// The text of the code, or null when nothing was read.
        /// </summary>
        Task<string> ScanQR();
    }
}
