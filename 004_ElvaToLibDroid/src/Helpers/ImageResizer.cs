/*
 * Scales images down while decoding with Android's BitmapFactory and writes them as PNG or JPEG to
 * a file or an in-memory stream. Both public methods go through ResizeImageToBitmap, which reads
 * only the bounds first, derives a power-of-two sample size and then decodes the reduced bitmap. A
 * missing or undecodable source yields a null bitmap, which the public methods log as failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Util;
using ElvaTo.Interfaces;

namespace ElvaTo.Lib.Droid.Helpers
{
    public class ImageResizer : IImageResizer
    {
        private async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(string sourceFile)
        {
            // InJustDecodeBounds makes the decode return no bitmap but fill OutWidth and
            // OutHeight, so the size is known without loading pixels.
            var options = new BitmapFactory.Options{InJustDecodeBounds = true};
            await BitmapFactory.DecodeFileAsync(sourceFile, options);
            return options;
        }

        /// <summary>
        /// Doubles the sample size while both half-dimensions divided by it stay above the request.
        /// Example: 4000x3000 with 1000x1000 gives halves 2000 and 1500. 1500/2 = 750 fails, so 2
        /// is returned and the image decodes at 2000x1500.
        /// </summary>
        private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            var height = (float)options.OutHeight;
            var width = (float)options.OutWidth;
            double inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        /// <summary>
        /// Returns null for a missing file. Otherwise it decodes twice, first for bounds, then for
        /// pixels at the computed sample size, which needs InJustDecodeBounds reset to false.
        /// </summary>
        private async Task<Bitmap> ResizeImageToBitmap(string sourceFile, int maxWidth, int maxHeight)
        {
            if (!File.Exists(sourceFile))
            {
                return null;
            }

            var options = await GetBitmapOptionsOfImageAsync(sourceFile);
            options.InSampleSize = CalculateInSampleSize(options, maxWidth, maxHeight);
            options.InJustDecodeBounds = false;

            var bm = await BitmapFactory.DecodeFileAsync(sourceFile, options);
            
            return bm;
        }

        /// <summary>
        /// Creates the target directory and replaces any existing file. A name ending in png gets
        /// PNG at quality 100, anything else JPEG at quality 95. A decode failure or a path with no
        /// directory is logged, and nothing is written.
        /// </summary>
        public async Task ResizeImageToFile(string sourceFile, string targetFile, int maxWidth, int maxHeight)
        {
            using (var bitmap = await ResizeImageToBitmap(sourceFile, maxWidth, maxHeight))
            {
                if (bitmap == null)
                {
                    Log.Error("ElvaTo", $"Image scaling failed: {sourceFile}");
                    return;
                }

                var d = Path.GetDirectoryName(targetFile);
                if (d == null)
                {
                    Log.Error("ElvaTo", $"TargetFile has no directory: {targetFile}");
                    return;
                }

                if (!Directory.Exists(d)) Directory.CreateDirectory(d);

                if (File.Exists(targetFile))
                    File.Delete(targetFile);

                // Write the image
                using (Stream outStream = File.Create(targetFile))
                {
                    if (targetFile.ToLower().EndsWith("png"))
                    {
                        await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 100, outStream);
                    }
                    else
                    {
                        await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 95, outStream);
                    }
                }

                // Frees the native pixel memory right after compression, before the using block
                // disposes the bitmap.
                bitmap.Recycle();
            }
        }

        /// <summary>
        /// Same encoding rule, chosen by extension. Returns null on decode failure; otherwise
        /// returns a rewound MemoryStream that the caller must dispose.
        /// </summary>
        public async Task<Stream> ResizeImageToStream(string sourceFile, string extension, int maxWidth, int maxHeight)
        {
            using (var bitmap = await ResizeImageToBitmap(sourceFile, maxWidth, maxHeight))
            {
                if (bitmap == null)
                {
                    Log.Error("ElvaTo", $"Image scaling failed: {sourceFile}");
                    return null;
                }
                
                Stream outStream = new MemoryStream();
                if (extension.ToLower().EndsWith("png"))
                {
                    await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 100, outStream);
                }
                else
                {
                    await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 95, outStream);
                }

                bitmap.Recycle();

                if (outStream.CanSeek)
                    outStream.Position = 0;

                return outStream;
            }
        }
    }
}
