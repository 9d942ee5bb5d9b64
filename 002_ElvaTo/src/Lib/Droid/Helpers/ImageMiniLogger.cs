/*
 * Sends FFImageLoading's IMiniLogger debug and error calls to the shared Messager, tagging each
 * message with a fixed prefix so image-loading output can be told apart in the log.
 */
using Net.Shared.Helpers;
using System;
using FFImageLoading.Helpers;

namespace ElvaTo.Lib.Droid.Helpers
{
    public class ImageMiniLogger : IMiniLogger
    {
        public void Debug(string message)
        {
            Messager.LogDebug("[FFIMAGELOADING]", message);
        }

        public void Error(string errorMessage)
        {
            Messager.LogError("[FFIMAGELOADING]", errorMessage);
        }

        public void Error(string errorMessage, Exception ex)
        {
            // Messager takes the exception before the message text, the reverse of this method's
            // parameter order.
            Messager.LogError("[FFIMAGELOADING]", ex, errorMessage);
        }
    }
}
