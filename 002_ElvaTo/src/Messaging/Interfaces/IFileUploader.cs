using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.Messaging.Interfaces
{
    /// <summary>
    /// Platform upload of a message file: multipart with header (the message) and the file.
    /// </summary>
    public interface IFileUploader
    {
        Task UploadFile(bool ignoreCertificates, string accessToken, string url, object header, string filePath, long length, IProgress<double> progress, CancellationToken token);
    }
}
