/*
 * Contract for file access: open, read, write, move, copy, save, create, inspect and remove files,
 * remove folders, place files by FileNature, derive an application type from a Uri and an
 * extension from a path, copy media into the album, and report file size.
 */
using Net.Shared.Helpers;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Shared.Interfaces
{
    public interface IFileService
    {
        Stream OpenReadFile(string filePath);
        byte[] ReadFile(string filePath);
        /// <summary>
        /// The length is nullable, so a stream of unknown size can be written; progress and an
        /// optional cancellation token follow the write.
        /// </summary>
        Task WriteFileAsync(Stream stream, long? length, string filePath, IProgress<double> progress, CancellationToken token = default(CancellationToken));
        void MoveFile(string srcFilePath, string destFilePath);
        void CopyFile(string srcFilePath, string destFilePath);
        void SaveFile(string filename, byte[] data);
        Stream CreateFile(string filename);
        DateTime GetCreationTime(string filePath);
        bool Exists(string filePath);
        void RemoveFile(string filePath);
        void RemoveFolder(string folder);

        /// <summary>
        /// GetFilePath places a given file name by nature, while GenerateFilePath needs only an
        /// extension and a nature.
        /// </summary>
        string GetFilePath(string filename, FileNature nature);

        string GenerateFilePath(string extention, FileNature nature);

        string GetApplicationType(Uri uri);
        string GetExtension(string filePath);

        Task<string> CopyMediaToAlbum(string fileName, bool isPhoto);

        long GetFileSize(string filePath);
    }
}
