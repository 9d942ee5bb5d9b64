/*
 * Contract for logs: zip the log files, named logs.zip by default, get a logger for the calling
 * file or a feature, and two display calls.
 */
using System.Runtime.CompilerServices;

namespace Net.Shared.Interfaces
{
    public interface ILogManager
    {
        string ZipLogFiles(string outputFileName = "logs.zip");
        ILogger GetLog([CallerFilePath] string callerFilePath = "");
        ILogger ForFeature(string feature);
        void DisplayAllLogs();
        void DisplayDebugLogs();
    }
}
