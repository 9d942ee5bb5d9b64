/*
 * Reads files bundled in the Android package assets, using the asset manager of whichever activity
 * is current, and returns the content as text or as a stream.
 */
using System.IO;
using Android.Content;
using Plugin.CurrentActivity;
using ElvaTo.Interfaces;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class AssetService : IAssetService
    {
        /// <summary>
        /// Try to reakd text file as string. Return null on errors.
        /// </summary>
        public string TryReadAsString(string assetFullName)
        {
            // Any exception is swallowed, for example a missing asset or no current activity, and
            // reported as null.
            try
            {
                return ReadAsString(assetFullName);
            }
            catch
            {
                return null;
            }
        }

        public string ReadAsString(string assetFullName)
        {
            // Needs a current activity. The reader is disposed after reading, which also closes
            // the asset stream.
            var assets = ((Context)CrossCurrentActivity.Current.Activity).Assets;
            using (var reader = new StreamReader(assets.Open(assetFullName)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Return embedded resource as Stream
        /// </summary>
        public Stream ReadAsStream(string assetFullName)
        {
            // The returned stream is left open, so the caller must dispose it.
            var assets = ((Context)CrossCurrentActivity.Current.Activity).Assets;
            return assets.Open(assetFullName);
        }
    }
}
