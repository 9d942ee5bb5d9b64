/*
 * Registers an Android service that hosts MessagingDataUploadService through the native
 * background-service base.
 */
using Android.App;
using ElvaTo.Messaging.Services;

namespace ElvaTo.Lib.Droid.Helpers
{
    [Service]
    public class MessagingDataUploadServiceWrapper : NativeBackgroundServiceBase<MessagingDataUploadService>
    {
    }
}
