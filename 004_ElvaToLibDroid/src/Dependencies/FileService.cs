/*
 * Implements IFileService on Android with System.IO calls, logging each step to the Android log.
 * GetFilePath and GenerateFilePath map a FileNature, and for multimedia the extension, to a cache,
 * downloads, media or temp folder, creating it if missing. The other members read, write, copy,
 * move or delete at those paths. WriteFileAsync copies a stream to disk with progress reports and
 * removes the partial file on failure. OpenUri and GetApplicationType hand a file to another app
 * by MIME type.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Util;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using SharedMessager = Net.Shared.Helpers.Messager;
using AppResources = ElvaTo.Resources.AppResources;
using Environment = Android.OS.Environment;
using Stream = System.IO.Stream;
using File = System.IO.File;


namespace ElvaTo.Lib.Droid.Dependencies
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Composite format for generated names: {0} is a GUID and {1} the extension, so ".png"
        /// yields "a" + GUID + ".png".
        /// </summary>
        const string FileNameFormat = "a{0}{1}";

        /// <summary>
        /// Starts an ACTION_VIEW intent with the MIME type from GetApplicationType. Any exception
        /// ends in an error toast instead of propagating, such as no app handling the type or a
        /// string System.Uri cannot parse.
        /// </summary>
        public void OpenUri(string uriString)
        {
            try
            {
                var u = Android.Net.Uri.Parse(uriString);
                var i = new Intent(Intent.ActionView);
                i.SetDataAndType(u, GetApplicationType(new Uri(uriString)));
                // NewTask is required because the activity is started from the application context
                // rather than from an activity; NewDocument opens the viewer as its own document
                // task.
                i.SetFlags(ActivityFlags.NewDocument | ActivityFlags.NewTask);
                Application.Context.StartActivity(i);
            }
            catch (Exception)
            {
                SharedMessager.Toast(AppResources.TitleError, AppResources.ExceptionNoAppAvailable);
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets other handles keep reading or writing the file. The caller owns
        /// and must dispose the stream. A missing file throws FileNotFoundException before opening.
        /// </summary>
        public Stream OpenReadFile(string filePath)
        {
            Log.Info("FileService", "Read all bytes from: {0}", filePath);
            if (!File.Exists(filePath)) throw new FileNotFoundException(filePath);

            return File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public byte[] ReadFile(string filePath)
        {
            Log.Info("FileService", "Read all bytes from: {0}", filePath);
            if (!File.Exists(filePath)) throw new FileNotFoundException(filePath);

            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Replaces filePath with the stream's content in 8 KB chunks. Progress is 0.1 after the
        /// old file is deleted, then the fraction written, then 1. On any failure, including
        /// cancellation through token, the partial file is deleted and the exception rethrown.
        /// </summary>
        public async Task WriteFileAsync(Stream stream, long? length, string filePath, IProgress<double> progress, CancellationToken token)
        {
            Log.Info("FileService", "Writing a file... {0} - {1}", filePath, DateTime.Now);
            var totalRead = 0;
            try
            {
                RemoveFile(filePath);
                progress?.Report(0.1);

                // With no length and an unseekable stream, the total is guessed as 32768 bytes; it
                // only drives progress.
                var totalLength = length ?? (stream.CanSeek ? stream.Length : 32768);

                using (var fileStream = File.Create(filePath))
                {
                    Log.Info("FileService", "File '{0}' is opened", filePath);

                    if (stream.CanSeek)
                    {
                        // Seekable streams are rewound so that a stream read earlier is still
                        // copied whole.
                        stream.Seek(0, SeekOrigin.Begin);
                    }


                    // rewind
                    byte[] buffer = new byte[8192]; //max blok
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead, token);
                        totalRead += bytesRead;

                        // With the 32768 guess, the fifth 8192-byte read brings totalRead to
                        // 40960, so totalLength becomes 81920 and progress drops back to 0.5; the
                        // reported fraction stays at or below 1.
                        if (totalLength < totalRead)
                        {
                            // this can happen for chunked responses, so we need to allow for more data
                            totalLength = totalRead * 2;
                        }

                        progress?.Report(totalRead / (double)totalLength);

                        // flush
                        await fileStream.FlushAsync(token);
                    }
                }

                Log.Warn("FileService", "Bytes read {0}/{1}", totalRead, totalLength);
                Log.Info("FileService", "Writing a file completed - {1}", filePath, DateTime.Now);

                progress?.Report(1);
            }
            catch (Exception ex)
            {
                Log.Warn("FileService", "Error when writing a file {0}: {1}", filePath, ex.Message);
                Log.Warn("FileService", "Bytes read {0}", totalRead);

                RemoveFile(filePath);
                throw;
            }
        }

        public void MoveFile(string srcFilePath, string destFilePath)
        {
            Log.Info("FileService", "Move file {0} to {1}", srcFilePath, destFilePath);
            // Throws if destFilePath already exists, as File.Move does not overwrite.
            File.Move(srcFilePath, destFilePath);
        }

        public void CopyFile(string srcFilePath, string destFilePath)
        {
            Log.Info("FileService", "Copy file {0} to {1}", srcFilePath, destFilePath);
            // Throws if destFilePath already exists, as File.Copy without the overwrite flag does
            // not replace it.
            File.Copy(srcFilePath, destFilePath);
        }

        /// <summary>
        /// File.WriteAllBytes creates the file or overwrites an existing one.
        /// </summary>
        public void SaveFile(string filePath, byte[] data)
        {
            Log.Info("FileService", "Writing all bytes to: {0}", filePath);
            File.WriteAllBytes(filePath, data);
            Log.Info("FileService", "Writing finished: {0}", filePath);
        }

        /// <summary>
        /// Creates or truncates the file; the caller owns the returned stream.
        /// </summary>
        public Stream CreateFile(string filename)
        {
            Log.Info("FileService", "Creating file: {0}", filename);
            return File.Create(filename);
        }

        public DateTime GetCreationTime(string filePath)
        {
            return File.GetCreationTime(filePath);
        }

        public bool Exists(string filePath)
        {
            var result = File.Exists(filePath);
            Log.Info("FileService", "File exists check: {0} -> {1}", filePath, result);
            return result;
        }

        /// <summary>
        /// Does nothing when the folder is missing. Directory.Delete without recursion throws
        /// IOException if the folder still holds files or subfolders.
        /// </summary>
        public void RemoveFolder(string folder)
        {
            Log.Info("FileService", "Try delete folder: {0}", folder);
            if (!Directory.Exists(folder)) return;
            Directory.Delete(folder);
            Log.Info("FileService", "Folder deleted: {0}", folder);
        }

        /// <summary>
        /// Missing files are ignored, which lets WriteFileAsync call this before writing and in its
        /// error path without checking first.
        /// </summary>
        public void RemoveFile(string filePath)
        {
            Log.Info("FileService", "Try delete file: {0}", filePath);
            if (!File.Exists(filePath)) return;
            File.Delete(filePath);
            Log.Info("FileService", "File deleted: {0}", filePath);
        }

        /// <summary>
        /// Joins fileName onto a base folder: Cache uses the external cache, External the app's
        /// downloads folder, Multimedia a media folder chosen by fileName's extension, and any
        /// other value the temp path.
        /// </summary>
        public string GetFilePath(string fileName, FileNature nature = default(FileNature))
        {
            string folderPath;

            switch (nature)
            {
                case FileNature.Cache:
                    folderPath = Application.Context.ExternalCacheDir?.AbsolutePath;
                    break;

                case FileNature.External:
                    folderPath = Application.Context.GetExternalFilesDir(Environment.DirectoryDownloads)?.AbsolutePath;
                    break;

                case FileNature.Multimedia:
                    string dirType;
                    // Extensions are compared lowercased, so PHOTO.JPG goes to pictures; unknown
                    // or missing extensions fall to documents.
                    switch (Path.GetExtension(fileName)?.ToLower())
                    {
                        case ".3gp":
                        case ".aac":
                        case ".wav":
                        case ".mp3":
                        case ".aiff":
                            dirType = Environment.DirectoryMusic;
                            break;

                        case ".mp4":
                        case ".mov":
                            dirType = Environment.DirectoryMovies;
                            break;

                        case ".gif":
                        case ".bmp":
                        case ".jpg":
                        case ".png":
                        case ".jpeg":
                            dirType = Environment.DirectoryPictures;
                            break;

                        default:
                            dirType = Environment.DirectoryDocuments;
                            break;
                    }
                    
                    folderPath = Application.Context.GetExternalFilesDir(dirType)?.AbsolutePath;
                    break;

                default:
                    folderPath = Path.GetTempPath();
                    break;
            }

            // Creates the folder on demand. If external storage gave no directory, folderPath is
            // null and Directory.CreateDirectory throws ArgumentNullException.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var filePath = System.IO.Path.Combine(folderPath, fileName);
            return filePath;
        }


        /// <summary>
        /// Works like GetFilePath but builds a fresh GUID-based name from FileNameFormat. extention
        /// is expected with its leading dot, as both the switch and the format assume. Null becomes
        /// ".dat" and sends Multimedia to documents.
        /// </summary>
        public string GenerateFilePath(string extention, FileNature nature = default(FileNature))
        {
            string folderPath;

            switch (nature)
            {
                case FileNature.External:
                    folderPath = Application.Context.GetExternalFilesDir(Environment.DirectoryDownloads)?.AbsolutePath;
                    break;

                case FileNature.Multimedia:
                    string dirType;
                    switch (extention?.ToLower())
                    {
                        case ".3gp":
                        case ".aac":
                        case ".wav":
                        case ".mp3":
                        case ".aiff":
                            dirType = Environment.DirectoryMusic;
                            break;

                        case ".mp4":
                        case ".mov":
                            dirType = Environment.DirectoryMovies;
                            break;

                        case ".gif":
                        case ".bmp":
                        case ".jpg":
                        case ".png":
                        case ".jpeg":
                            dirType = Environment.DirectoryPictures;
                            break;

                        default:
                            dirType = Environment.DirectoryDocuments;
                            break;
                    }

                    folderPath = Application.Context.GetExternalFilesDir(dirType)?.AbsolutePath;
                    break;

                case FileNature.Cache:
                    folderPath = Application.Context.ExternalCacheDir?.AbsolutePath;
                    break;

                default:
                    folderPath = Path.GetTempPath();
                    break;
            }

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var filePath = System.IO.Path.Combine(folderPath, string.Format(FileNameFormat, Guid.NewGuid(), extention ?? ".dat"));

            Log.Info("FileService", "File path generated: {0}", filePath);
            return filePath;
        }

        public string GetApplicationType(Uri uri)
        {
            try
            {
                var fileName = Path.GetFileName(uri.LocalPath);
                var ext = Path.GetExtension(fileName);
                switch (ext.ToLower())
                {
                    case ".doc":
                    case ".docx":
                        return "application/msword";
                    case ".pdf":
                        return "application/pdf";
                    case ".xls":
                    case ".xlsx":
                        return "application/vnd.ms-excel";
                    case ".jpg":
                    case ".jpeg":
                        return "image/jpeg";
                    case ".png":
                        return "image/png";
                    default:
                        return "*/*";
                }
            }
            catch (Exception) { return "*/*"; }
        }



        public string GetExtension(string filePath)
        {
            return Path.GetExtension(filePath);
        }

        /// <summary>
        /// Copies a photo or a video into the device's pictures or movies folder and returns the
        /// copy's path.
        /// </summary>
        public Task<string> CopyMediaToAlbum(string fileName, bool isPhoto)
        {
            // Uses the app's external files directory for pictures or movies; CreateDirectory does
            // nothing when it already exists.
            var folder = Application.Context.GetExternalFilesDir(isPhoto ? Environment.DirectoryPictures : Environment.DirectoryMovies)?.AbsolutePath;
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, Path.GetFileName(fileName));
            // Overwrite is true, so an earlier copy with the same name is replaced. The work is
            // synchronous, and the returned Task is already completed.
            File.Copy(fileName, target, true);
            return Task.FromResult(target);
        }

        /// <summary>
        /// Returns 0 for a null or empty path or a missing file, the same as for an empty file.
        /// </summary>
        public long GetFileSize(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                if (Exists(filePath))
                {
                    var fi = new FileInfo(filePath);
                    return fi.Length;
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds a free name in folder. A missing extension becomes .jpg for photos and .mp4
        /// otherwise, then a counter is appended until no file matches. For example, if clip.mp4
        /// and clip_1.mp4 exist, it yields clip_2.mp4.
        /// </summary>
        static string GetUniquePath(string folder, string name, bool isPhoto)
        {
            var ext = Path.GetExtension(name);
            if (ext == string.Empty)
            {
                ext = isPhoto ? ".jpg" : ".mp4";
            }

            name = Path.GetFileNameWithoutExtension(name);
            var nname = name + ext;
            var i = 1;
            while (File.Exists(Path.Combine(folder, nname)))
            {
                nname = name + "_" + (i++) + ext;
            }

            return Path.Combine(folder, nname);
        }
    }
}
