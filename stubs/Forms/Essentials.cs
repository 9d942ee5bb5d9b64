// Stand-in for Xamarin.Essentials (its served netstandard build only throws): called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Imitates the Xamarin.Essentials members the app calls so that it can run on a desktop.
    /// Permission checks always report Granted. Launcher, dialer, SMS, share and email calls only
    /// print a console line. File and gallery picks take the newest file from folders under the
    /// app's data folder. The main-thread call goes through Forms' Device. Preferences persist in a
    /// text file, with DateTime values stored as binary ticks and all other values as
    /// invariant-culture text.
    /// </summary>
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        // Every permission is granted here.
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            /// <summary>
            /// On Android, Xamarin.Essentials gives each platform permission its list of manifest
            /// permissions here, but in this stub the list is always empty.
            /// </summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];
        }

        public class Camera : BasePlatformPermission { }
        public class Microphone : BasePlatformPermission { }
        public class StorageRead : BasePlatformPermission { }
        public class StorageWrite : BasePlatformPermission { }
        public class LocationWhenInUse : BasePlatformPermission { }
    }

    public class FileBase
    {
        public FileBase(string fullPath, string contentType = null) { FullPath = fullPath; ContentType = contentType; }
        public string FullPath { get; }
        public string ContentType { get; }
        public string FileName => Path.GetFileName(FullPath);
        public override string ToString() => ContentType == null ? FullPath : $"{FullPath} ({ContentType})";
    }

    public class ReadOnlyFile : FileBase { public ReadOnlyFile(string fullPath) : base(fullPath) { } }
    public class ShareFile : FileBase { public ShareFile(string fullPath, string contentType = null) : base(fullPath, contentType) { } }
    public class EmailAttachment : FileBase { public EmailAttachment(string fullPath) : base(fullPath) { } }
    public class FileResult : FileBase { public FileResult(string fullPath) : base(fullPath) { } }

    public class OpenFileRequest { public ReadOnlyFile File { get; set; } }
    public class ShareFileRequest { public string Title { get; set; } public ShareFile File { get; set; } }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients) { Body = body; Recipients = recipients?.ToList() ?? new List<string>(); }
        public string Body { get; set; }
        public List<string> Recipients { get; set; }
    }

    // No other app here to hand things to: each call prints what it would open and returns.
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => Shown.Say($"[Launcher] open {uri}");
        public static Task OpenAsync(Uri uri) => Shown.Say($"[Launcher] open {uri}");
        public static Task OpenAsync(OpenFileRequest request) => Shown.Say($"[Launcher] open file {request.File}");
    }

    public static class PhoneDialer { public static void Open(string number) => Shown.Say($"[PhoneDialer] dial {number}"); }
    public static class Sms { public static Task ComposeAsync(SmsMessage message) => Shown.Say($"[Sms] to {string.Join(";", message.Recipients)}: {message.Body}"); }
    public static class Share { public static Task RequestAsync(ShareFileRequest request) => Shown.Say($"[Share] {request.Title}: {request.File}"); }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message) =>
            Shown.Say($"[Email] {message.Subject}: {message.Body} [{string.Join(", ", message.Attachments)}]");
    }

    // The files to pick from are the folder "documents" of the app's data folder: a pick takes its newest
    // file, and ends as cancelled (null) when it has none.
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync() => Task.FromResult(HomeFolder.Newest("documents") is string path ? new FileResult(path) : null);
    }

    // A folder of the app's data folder (ELVATO_HOME, else a temp folder), as the phone's gallery or files.
    static class HomeFolder
    {
        // The folder's newest file with one of the extensions given (any file when none are); null when none.
        internal static string Newest(string folder, params string[] extensions)
        {
            var dir = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("ELVATO_HOME") ?? Path.Combine(Path.GetTempPath(), "ElvaTo"), folder));
            return dir.Exists ? dir.GetFiles().Where(f => extensions.Length == 0 || extensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName : null;
        }
    }

    // Runs on the Forms main thread (the stand-in platform's loop).
    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Action action) => Xamarin.Forms.Device.InvokeOnMainThreadAsync(action);
    }

    static class Shown
    {
        internal static Task Say(string text)
        {
            Console.WriteLine(text);
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Essentials
{
    // Preferences kept in one file under the app's data folder (ELVATO_HOME, else a temp folder),
    // one "key<TAB>value" line each, so they last across restarts.
    public static class Preferences
    {
        static readonly object Sync = new object();
        static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("ELVATO_HOME") ?? Path.Combine(Path.GetTempPath(), "ElvaTo"), "preferences.txt");

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var tab = line.IndexOf('\t');
                    if (tab > 0) values[line.Substring(0, tab)] = Uri.UnescapeDataString(line.Substring(tab + 1));
                }
            return values;
        }

        public static T Get<T>(string key, T defaultValue)
        {
            lock (Sync)
                return Load().TryGetValue(key, out var text)
                    ? (typeof(T) == typeof(DateTime) ? (T)(object)DateTime.FromBinary(long.Parse(text)) : (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture))
                    : defaultValue;
        }

        public static void Set<T>(string key, T value)
        {
            lock (Sync)
            {
                var values = Load();
                if (value == null) values.Remove(key);
                else values[key] = value is DateTime date ? date.ToBinary().ToString() : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(x => x.Key + "\t" + Uri.EscapeDataString(x.Value)));
            }
        }
    }
}
