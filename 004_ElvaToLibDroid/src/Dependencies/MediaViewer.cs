/*
 * Opens a local media file in another app by wrapping it in a FileProvider content URI and sending
 * a view intent with a read grant. The MIME type comes from GetMimeType, and the result tells only
 * whether the activity could be started.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Webkit;
using AndroidX.Core.Content;
using Java.IO;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Interfaces;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class MediaViewer : IMediaViewer
    {
        /// <summary>
        /// Returns false for blank input or when building the URI or starting the activity throws;
        /// the check is synchronous, and the task comes back already completed.
        /// </summary>
        public Task<bool> OpenMedia(string file, global::Messaging.Shared.Models.MediaTypes type)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return Task.FromResult(false);
            }

            System.Console.WriteLine("Prepare to OpenMedia: " + file);

            Java.IO.File _file = new Java.IO.File(file);
            var mimeType = GetMimeType(file);

            try
            {
                // Get a content URI for the file
                // Note: this requires FileProvider setup:
                // https://developer.android.com/reference/android/support/v4/content/FileProvider
                Android.Net.Uri uri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", _file);
                System.Console.WriteLine("OpenMedia: " + uri);
                // Create an intent to open the content URI

                Intent intent = new Intent(Intent.ActionView);
                // NewTask is needed because the activity is started from the application context,
                // not from an activity.
                intent.AddFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.SetDataAndType(uri, mimeType);

                Android.App.Application.Context.StartActivity(intent);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("OpenMedia exception: " + ex.Message);
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// GetExtension returns null only for a null name; a name without an extension gives "",
        /// which finds no type, so the result is an empty string.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName);
            if (extension == null)
            {
                return null;
            }

            // Compared case-sensitively, so ".MP4" goes through the map lookup instead.
            if (extension == ".mp4")
            {
                return "video/mp4";
            }
            // The map is tried with the dot and then without it, and an empty string stands in
            // when both give null.
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension) ??
                MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.TrimStart('.')) ?? string.Empty;
            return mimeType;
        }

    }
}
