/*
 * Configures NLog for the app and hands out loggers wrapped as NLogLogger. Each SetLevel call
 * builds a fresh configuration with a rolling file target in the external cache's Logs directory
 * and a LogCat target. Both targets receive every logger's messages at or above the chosen level,
 * and the new configuration is applied to loggers that already exist. ZipLogFiles packs the Logs
 * directory into one archive, and Dispose flushes and shuts NLog down.
 */
using Android.App;
using Net.Shared.Interfaces;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class NLogManager : ILogManager, IDisposable
    {
        public string ZipLogFiles(string outputFileName="logs.zip")
        {
            // ExternalCacheDir can be null; then Path.Combine receives null and throws
            // ArgumentNullException instead of returning null.
            var basePath = System.IO.Path.Combine(Application.Context.ExternalCacheDir?.AbsolutePath, "Logs");

            // Null here means the Logs directory does not exist.
            if (!Directory.Exists(basePath))
            {
                return null;
            }
            var outputPath = System.IO.Path.Combine(basePath, outputFileName);

            // A zip left by an earlier call is removed first, so the output is always rebuilt from
            // the current files.
            if (System.IO.File.Exists(outputPath))
            {
                System.IO.File.Delete(outputPath);
            }

            Core.Misc.Compress(basePath, outputPath);

            return outputPath;
        }

        private void AddFileTarget(LoggingConfiguration config, LogLevel level)
        {
            var basePath = Application.Context.ExternalCacheDir?.AbsolutePath;
            var logPath = System.IO.Path.Combine(basePath, "Logs", "current.txt");
            var archivePath = System.IO.Path.Combine(basePath, "Logs", "archive.{{#}}.txt");

            // current.txt is archived at every startup and once it grows past 52428800 bytes (50 ×
            // 1024 × 1024). Archives are compressed, numbered by date and sequence, and capped at
            // 10. With KeepFileOpen false, the file is reopened for each write.
            var fileTarget = new FileTarget()
            {
                Layout = "${longdate} ${message} ${exception:format=tostring}",
                FileName = logPath,
                ArchiveFileName = archivePath,
                ArchiveNumbering = ArchiveNumberingMode.DateAndSequence,
                ArchiveAboveSize = 52428800, // 50MB
                ArchiveOldFileOnStartup = true,
                EnableArchiveFileCompression = true,
                MaxArchiveFiles = 10,
                ConcurrentWrites = true,
                KeepFileOpen = false
            };

            config.AddTarget("file", fileTarget);
            config.LoggingRules.Add(new LoggingRule("*", level, fileTarget));
        }

        private void AddConsoleTarget(LoggingConfiguration config, LogLevel level)
        {
            var consoleTarget = new ConsoleTarget();
            consoleTarget.Layout = "${longdate} ${message} ${exception:format=tostring}";

            config.AddTarget("console", consoleTarget);
            config.LoggingRules.Add(new LoggingRule("*", level, consoleTarget));
        }

        private void AddLogCatTarget(LoggingConfiguration config, LogLevel level)
        {
            Target.Register<Logging.LogCatTarget>("LogCat");
            var logCatTarget = new Logging.LogCatTarget();
            logCatTarget.Layout = "${longdate} ${message} ${exception:format=tostring}";
            // Entries appear in Android logcat under the tag "[SV]".
            logCatTarget.Tag = "[SV]";

            config.AddTarget("logcat", logCatTarget);
            config.LoggingRules.Add(new LoggingRule("*", level, logCatTarget));
        }

        /// <summary>
        /// With no argument, logging starts at Debug, so Trace messages are dropped until
        /// DisplayAllLogs is called.
        /// </summary>
        public NLogManager() : this(LogLevel.Debug)
        {

        }

        public NLogManager(LogLevel baseLevel)
        {
            Android.Util.Log.Debug("[LOGGING]", "Create NLogManager");

            SetLevel(baseLevel);
        }

        public void DisplayAllLogs()
        {
            SetLevel(LogLevel.Trace);
        }

        public void DisplayDebugLogs()
        {
            SetLevel(LogLevel.Debug);
        }

        /// <summary>
        /// Each call discards the previous configuration and builds a new one in which only the
        /// file and LogCat targets are present, both at the same level.
        /// </summary>
        public void SetLevel(LogLevel baseLevel)
        {
            try
            {
                Android.Util.Log.Debug("[LOGGING]", String.Format("Setting log level: {0}", baseLevel));
                var config = new LoggingConfiguration();

                AddFileTarget(config, baseLevel);
                AddLogCatTarget(config, baseLevel);

                LogManager.Configuration = config;
                // This makes loggers already handed out, such as those held by NLogLogger
                // instances, follow the new rules instead of the old ones.
                LogManager.ReconfigExistingLoggers();


                Android.Util.Log.Debug("[LOGGING]", "Creation successfull");

                foreach(var target in LogManager.Configuration.AllTargets)
                {
                    Android.Util.Log.Debug("[LOGGING]", target.ToString());
                }
                foreach(var rule in LogManager.Configuration.LoggingRules)
                {
                    Android.Util.Log.Debug("[LOGGING]", rule.ToString());
                }

            }catch(Exception ex)
            {
                Android.Util.Log.Debug("[LOGGING]", "Unable to create NLogManager: " + ex.Message + " || " + ex.StackTrace);
                // A configuration failure is written only to logcat and is not rethrown; NLog is
                // shut down instead.
                LogManager.Shutdown();
            }
        }

        public void Dispose()
        {
            Android.Util.Log.Debug("[LOGGING]", "Dispose: Flusing logs");

            try
            {
                // This marker entry is best effort: a failure writing it is swallowed so that
                // Flush and Shutdown still run.
                LogManager.GetCurrentClassLogger()?.Info("[LOGGING] Dispose: Flusing logs");
            }
            catch
            {
            }
            
            LogManager.Flush();
            LogManager.Shutdown();
        }

        public Net.Shared.Interfaces.ILogger GetLog([CallerFilePath]string callerFilePath = "")
        {
            // callerFilePath defaults to the caller's source path and is cut after the last "/",
            // so "/src/App/Store.cs" names the logger "Store.cs". A path without "/" is kept
            // whole.
            var name = callerFilePath ?? string.Empty;
            if (name.Contains("/"))
            {
                var lastFS = name.LastIndexOf("/", StringComparison.CurrentCultureIgnoreCase);
                name = name.Substring(lastFS + 1);
            }

            var log = LogManager.GetLogger(name);
            return new NLogLogger(log);
        }

        public Net.Shared.Interfaces.ILogger ForFeature(string featureName)
        {
            // Every feature shares the single logger named "ElvaTo", and features differ only by
            // the Feature text in each message.
            var log = LogManager.GetLogger("ElvaTo");
            return new NLogLogger(log)
            {
                Feature = featureName
            };
        }
    }
}
