// Stand-in for Mono.Android's Android.App / Content / OS / Util / Accounts (not served by NuGet): called members only.
// App folders are real folders here; services, activities, accounts and notifications live in this process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Newtonsoft.Json.Linq;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string Nfc = "android.permission.NFC";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogAlert = 17301543;
            public const int IcMediaPause = 17301539;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, O = 26, Q = 29, Tiramisu = 33 }
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API 33 here, whatever the machine, while a device reports its own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
    public static class Process { public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id; }
    public interface IParcelable : IJavaObject { }
    public interface IBinder : IJavaObject { }

    // A plain key → value holder.
    public class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        internal object Get(string key) => Map.TryGetValue(key, out var v) ? v : null;
        T Get<T>(string key, T def) => Map.TryGetValue(key, out var v) && v is T t ? t : def;
        public void PutString(string key, string value) => Map[key] = value;
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public void PutInt(string key, int value) => Map[key] = value;
        public void PutBundle(string key, Bundle value) => Map[key] = value;
        public void PutParcelable(string key, IParcelable value) => Map[key] = value;
        public string GetString(string key) => Get<string>(key, null);
        public bool GetBoolean(string key, bool def = false) => Get(key, def);
        public int GetInt(string key, int def = 0) => Get(key, def);
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
        public Java.Lang.Object GetParcelable(string key, Java.Lang.Class clazz) => GetParcelable(key);
        public override string ToString() => "Bundle[{" + string.Join(", ", Map.Select(p => p.Key + "=" + p.Value)) + "}]";
    }

    public class Handler : Java.Lang.Object { }

    public enum WakeLockFlags { Partial = 1 }
    public class PowerManager : Java.Lang.Object
    {
        /// <summary>
        /// The flags and tag are ignored, and the lock never keeps a CPU awake.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();
        // No battery here, so nothing is battery-optimised.
        public bool IsIgnoringBatteryOptimizations(string packageName) => true;
        public class WakeLock : Java.Lang.Object
        {
            int count;
            bool referenceCounted = true;
            public void SetReferenceCounted(bool value) => referenceCounted = value;
            public void Acquire() => count++;
            /// <summary>
            /// Releasing with a count of zero does nothing here, where Android throws an
            /// under-locked RuntimeException for a reference-counted lock.
            /// </summary>
            public void Release() { if (count > 0) count = referenceCounted ? count - 1 : 0; }
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download", DirectoryMusic = "Music", DirectoryMovies = "Movies", DirectoryPictures = "Pictures", DirectoryDocuments = "Documents";
    }
}

namespace Android.Util
{
    public static class Log
    {
        static int Write(char level, string tag, string msg, object[] args)
        {
            if (args != null && args.Length > 0) try { msg = string.Format(msg, args); } catch (FormatException) { }
            // Writes to standard output instead of logcat; a format string that does not match its
            // arguments is printed unformatted.
            Console.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }
        public static int Verbose(string tag, string msg, params object[] args) => Write('V', tag, msg, args);
        public static int Debug(string tag, string msg, params object[] args) => Write('D', tag, msg, args);
        public static int Info(string tag, string msg, params object[] args) => Write('I', tag, msg, args);
        public static int Warn(string tag, string msg, params object[] args) => Write('W', tag, msg, args);
        public static int Error(string tag, string msg, params object[] args) => Write('E', tag, msg, args);
        public static int Wtf(string tag, string msg, params object[] args) => Write('F', tag, msg, args);
    }
    // Always empty: no scan data exists here.
    public class SparseArray : Java.Lang.Object
    {
        public int Size() => 0;
        public int KeyAt(int index) => throw new IndexOutOfRangeException();
    }
    public enum ComplexUnitType { Dip = 1 }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { Activities = 1, MetaData = 128 }
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    [Flags] public enum ForegroundService { None = 0, TypeLocation = 8 }
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }
    // Only this app is installed, and the machine has none of the optional features.
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera", FeatureMicrophone = "android.hardware.microphone";
        public class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string name) : base(name) { } }
        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags();
        }
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, default(PM.PackageInfoFlags));
        public PackageInfo GetPackageInfo(string packageName, PM.PackageInfoFlags flags)
        {
            if (packageName != Android.App.Application.Context.PackageName) throw new NameNotFoundException(packageName);
            var v = Android.App.Application.Context.GetType().Assembly.GetName().Version ?? new Version(1, 0);
            // The values come from the assembly version of the app's class, not from the manifest:
            // version 1.2.3 gives "1.2.3" and code 10203.
            return new PackageInfo { PackageName = packageName, VersionName = v.ToString(3), LongVersionCode = v.Major * 10000 + v.Minor * 100 + v.Build };
        }
        public bool HasSystemFeature(string name) => false;
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Android.App.Application.Context.PackageName) return null;
            // The launcher activity is found by scanning the loaded types for MainLauncher, where
            // Android resolves it from the manifest.
            var main = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            var i = main == null ? new Intent(Intent.ActionMain) : new Intent(Android.App.Application.Context, main).SetAction(Intent.ActionMain);
            return i.AddCategory(Intent.CategoryLauncher);
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // Looks the name up in the apps' generated Resource classes (Resource.Drawable, Resource.Id, ...).
        public int GetIdentifier(string name, string defType, string defPackage) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.DeclaringType?.Name == "Resource" && string.Equals(t.Name, defType, StringComparison.OrdinalIgnoreCase))
                .Select(t => t.GetField(name, BindingFlags.Public | BindingFlags.Static)).Where(f => f != null)
                .Select(f => (int)f.GetValue(null)).FirstOrDefault();
    }
    // Assets are files in an Assets folder beside the program.
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content
{
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, NewDocument = 0x80000, ClearWhenTaskReset = 0x80000, SingleTop = 0x20000000,
        NewTask = 0x10000000, ClearTop = 0x4000000, ClearTask = 0x8000
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW", CategoryLauncher = "android.intent.category.LAUNCHER";
        readonly Bundle extras = new Bundle();
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { ComponentType = type; Component = new ComponentName(context?.PackageName ?? Android.App.Application.Context.PackageName, type.FullName); }
        internal Type ComponentType { get; }
        public ComponentName Component { get; }
        public string Action { get; set; }
        ActivityFlags flags;
        Android.Net.Uri data;
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddFlags(ActivityFlags flags) { this.flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { this.flags = flags; return this; }
        /// <summary>
        /// The category is dropped, unlike Android, which stores it on the intent.
        /// </summary>
        public Intent AddCategory(string category) => this;
        public Intent SetDataAndType(Android.Net.Uri data, string type) { this.data = data; return this; }
        public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, bool value) { extras.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, int value) { extras.PutInt(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { extras.PutParcelable(name, value); return this; }
        public Intent PutExtras(Bundle b) { foreach (var p in b.Map) extras.Map[p.Key] = p.Value; return this; }
        public bool HasExtra(string name) => extras.ContainsKey(name);
        public string GetStringExtra(string name) => extras.GetString(name);
        public int GetIntExtra(string name, int def) => extras.GetInt(name, def);
        public bool GetBooleanExtra(string name, bool def) => extras.GetBoolean(name, def);
        public Java.Lang.Object GetParcelableExtra(string name) => extras.Get(name) as Java.Lang.Object;
        public IParcelable[] GetParcelableArrayExtra(string name) => extras.Get(name) as IParcelable[];
        public Java.Lang.Object[] GetParcelableArrayExtra(string name, Java.Lang.Class clazz) => GetParcelableArrayExtra(name)?.Cast<Java.Lang.Object>().ToArray();
        public override string ToString() => "Intent { act=" + Action + (flags != 0 ? $" flg=0x{(int)flags:x}" : "") + (Component != null ? " cmp=" + Component.ClassName : "") + (data != null ? " dat=" + data : "") + " }";
    }

    public class IntentFilter : Java.Lang.Object
    {
        /// <summary>
        /// The action is not kept, so the filter matches nothing.
        /// </summary>
        public IntentFilter(string action) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr handle, JniHandleOwnership transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity", NotificationService = "notification", WifiService = "wifi", PowerService = "power",
            BluetoothService = "bluetooth", RestrictionsService = "restrictions", AccountService = "account";
        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) { }

        static readonly Dictionary<string, object> services = new Dictionary<string, object>();

        // ELVATO_HOME, else a folder in the temp folder.
        internal static string Home => System.Environment.GetEnvironmentVariable("ELVATO_HOME") is string h && h != "" ? h : Path.Combine(Path.GetTempPath(), "elvato");
        /// <summary>
        /// Creates the folder under Home on each call, so GetExternalFilesDir("Pictures") gives
        /// Home/external/files/Pictures, not a folder in the app's storage on a device.
        /// </summary>
        static Java.IO.File Dir(params string[] parts) => new Java.IO.File(Directory.CreateDirectory(Path.Combine(new[] { Home }.Concat(parts).ToArray())).FullName);

        /// <summary>
        /// Taken from the lowercased namespace of the app's class, not from the manifest.
        /// </summary>
        public virtual string PackageName => Android.App.Application.Context.GetType().Namespace?.ToLowerInvariant() ?? "app";
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources Resources { get; } = new Resources();
        public AssetManager Assets { get; } = new AssetManager();
        public Java.IO.File FilesDir => Dir("files");
        public Java.IO.File CacheDir => Dir("cache");
        public Java.IO.File ExternalCacheDir => Dir("external", "cache");
        public Java.IO.File GetExternalFilesDir(string type) => type == null ? Dir("external", "files") : Dir("external", "files", type);
        /// <summary>
        /// Every permission counts as granted, so no runtime request is ever needed.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;
        /// <summary>
        /// Any id gives a blank drawable, where Android throws Resources.NotFoundException for an
        /// unknown id.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable();

        public object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var s))
                    services[name] = s = name switch
                    {
                        ActivityService => new Android.App.ActivityManager(),
                        NotificationService => new Android.App.NotificationManager(),
                        WifiService => new Android.Net.Wifi.WifiManager(),
                        PowerService => new PowerManager(),
                        BluetoothService => new Android.Bluetooth.BluetoothManager(),
                        RestrictionsService => new RestrictionsManager(),
                        AccountService => new Android.Accounts.AccountManager(),
                        _ => null
                    };
                return s;
            }
        }

        // Nothing here sends broadcasts (no radios to report on).
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => null;
        public void UnregisterReceiver(BroadcastReceiver receiver) { }

        // Services: one instance per class, created on first start; callbacks run on the main thread.
        internal static readonly Dictionary<Type, Android.App.Service> Running = new Dictionary<Type, Android.App.Service>();
        static int startId;
        public ComponentName StartService(Intent service)
        {
            var t = service.ComponentType ?? throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + service);
            Xamarin.Forms.Forms.Loop.Post(_ =>
            {
                Android.App.Service s;
                lock (Running)
                    if (!Running.TryGetValue(t, out s)) Running[t] = s = (Android.App.Service)Activator.CreateInstance(t);
                if (!s.Created) { s.Created = true; s.OnCreate(); }
                s.OnStartCommand(service, 0, System.Threading.Interlocked.Increment(ref startId));
            }, null);
            return service.Component;
        }
        /// <summary>
        /// A foreground service here need not call StartForeground, where Android stops the app if
        /// it does not do so soon after the start.
        /// </summary>
        public ComponentName StartForegroundService(Intent service) => StartService(service);
        public bool StopService(Intent service)
        {
            Android.App.Service s;
            lock (Running) if (!Running.TryGetValue(service.ComponentType, out s)) return false;
            s.StopSelf();
            return true;
        }

        // An explicit intent for an activity class starts that activity here; any other intent is only printed.
        public void StartActivity(Intent intent) => Android.App.Activity.Launch(intent, null, 0);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    // Managed configuration, read from the JSON object in SettingsFile (key → string, bool, int or nested object).
    public class RestrictionsManager : Java.Lang.Object
    {
        public static string SettingsFile { get; set; }
        public Bundle ApplicationRestrictions => SettingsFile != null && File.Exists(SettingsFile) ? ToBundle(JObject.Parse(File.ReadAllText(SettingsFile))) : new Bundle();
        static Bundle ToBundle(JObject o)
        {
            var b = new Bundle();
            foreach (var p in o.Properties())
                switch (p.Value.Type)
                {
                    case JTokenType.Object: b.PutBundle(p.Name, ToBundle((JObject)p.Value)); break;
                    case JTokenType.Boolean: b.PutBoolean(p.Name, (bool)p.Value); break;
                    case JTokenType.Integer: b.PutInt(p.Name, (int)p.Value); break;
                    case JTokenType.Null: break;
                    default: b.PutString(p.Name, (string)p.Value); break;
                }
            return b;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Panel { public const string ActionWifi = "android.settings.panel.action.WIFI"; }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification n) { Id = id; Notification = n; }
        public int Id { get; }
        public Android.App.Notification Notification { get; }
        public string PackageName => Android.App.Application.Context.PackageName;
    }
}

namespace Android.App.Job
{
    public class JobParameters : Java.Lang.Object { }
    public abstract class JobService : Service
    {
        public override IBinder OnBind(Intent intent) => null;
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
    }
}

namespace Android.App
{
    using Android.Service.Notification;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public bool Exported { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public ForegroundService ForegroundServiceType { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ApplicationAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }
    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { None = 0 }
    [Flags] public enum StopForegroundFlags { Remove = 1 }
    public enum TrimMemory { Complete = 80 }

    public class Application : ContextWrapper
    {
        static Application current;
        internal static Activity CurrentActivity;
        public Application() => Made();
        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) => Made();
        void Made()
        {
            if (current == null || current.GetType() == typeof(Application)) current = this;
            // As Android's runtime does at start, the app's "personal" folder is its files folder (.NET reads it here from XDG_DOCUMENTS_DIR).
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FilesDir.AbsolutePath);
            // A phone always has a locale; a machine without one would leave the app's requests without a language.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.Length == 0)
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
        }
        // The app's [Application] class once the start made it; a plain one before.
        public static Context Context => current ?? new Application();
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
    }

    public class Activity : ContextWrapper
    {
        Activity caller;
        int requestCode = -1;
        bool finishing;
        public Intent Intent { get; set; }
        public Application Application => (Application)Application.Context;
        public Android.Views.LayoutInflater LayoutInflater => new Android.Views.LayoutInflater(this);

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.CurrentActivity = this;
        protected virtual void OnResume() => Application.CurrentActivity = this;
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { if (Application.CurrentActivity == this) Application.CurrentActivity = null; }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnTrimMemory(TrimMemory level) { }

        // What the system calls to drive the lifecycle (the start and tests use these).
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformDestroy() => OnDestroy();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void SetTheme(int resId) { }
        public void StartActivityForResult(Intent intent, int requestCode) => Launch(intent, this, requestCode);
        public void Finish()
        {
            if (finishing) return;
            finishing = true;
            Xamarin.Forms.Forms.Loop.Post(_ =>
            {
                OnPause(); OnDestroy();
                if (caller != null) caller.OnActivityResult(requestCode, Result.Canceled, null); // no result was set
            }, null);
        }
        public void FinishAffinity() => Finish();

        internal static void Launch(Intent intent, Activity caller, int requestCode)
        {
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                Console.WriteLine("[StartActivity] " + intent);
                return;
            }
            Xamarin.Forms.Forms.Loop.Post(_ =>
            {
                var a = (Activity)Activator.CreateInstance(intent.ComponentType);
                a.Intent = intent; a.caller = caller; a.requestCode = requestCode;
                a.OnCreate(null); a.OnResume();
            }, null);
        }
    }

    public abstract class Service : ContextWrapper
    {
        internal bool Created, Foreground;
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        public void StartForeground(int id, Notification notification) { Foreground = true; ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification); }
        public void StartForeground(int id, Notification notification, ForegroundService type) => StartForeground(id, notification);
        /// <summary>
        /// The notification stays among the active ones even with Remove, which on Android takes it
        /// away.
        /// </summary>
        public void StopForeground(StopForegroundFlags flags) => Foreground = false;
        public void StopSelf()
        {
            lock (Running) if (!Running.TryGetValue(GetType(), out var s) || s != this) return; else Running.Remove(GetType());
            Xamarin.Forms.Forms.Loop.Post(_ => OnDestroy(), null);
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; internal set; }
            public int Pid { get; internal set; }
            public bool Foreground { get; internal set; }
        }
        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            lock (Context.Running)
                return Context.Running.Take(maxNum).Select(p => new RunningServiceInfo { Service = new ComponentName(Application.Context.PackageName, p.Key.FullName), Pid = Android.OS.Process.MyPid(), Foreground = p.Value.Foreground }).ToList();
        }
    }

    public enum NotificationImportance { Low = 2, Default = 3, High = 4 }
    public enum NotificationVisibility { Public = 1 }
    public class Notification : Java.Lang.Object
    {
        internal string Title, Text, ChannelId;
        internal List<string> Lines = new List<string>();
        public const string ExtraTitle = "android.title", ExtraText = "android.text";
        /// <summary>
        /// A new Bundle holding only the title and text is built on each read, so changes made to
        /// it are lost, unlike Android's persistent extras.
        /// </summary>
        public Bundle Extras { get { var b = new Bundle(); b.PutString(ExtraTitle, Title); b.PutString(ExtraText, Text); return b; } }
        public PendingIntent ContentIntent { get; set; }
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            /// <summary>
            /// Auto-cancel is ignored, so a sent notification stays active.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Notification Build() => n;
        }
    }
    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The importance is not kept.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        internal string Id { get; }
        public string Name { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public void EnableVibration(bool vibration) { }
        public void SetShowBadge(bool showBadge) { }
    }
    // Posted notifications are printed and kept until cancelled.
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<(string, int), Notification> active = new Dictionary<(string, int), Notification>();
        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }
        public NotificationChannel GetNotificationChannel(string id) { lock (channels) return channels.TryGetValue(id, out var c) ? c : null; }
        public void Notify(int id, Notification notification) => Notify(null, id, notification);
        /// <summary>
        /// The channel is not checked, whereas Android drops a notification posted to a channel
        /// that was never created.
        /// </summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (active) active[(tag, id)] = notification;
            Console.WriteLine($"[Notification {tag}{id}] {notification.Title}: {notification.Text}" + string.Concat(notification.Lines.Select(l => "\n  " + l)));
        }
        public void Cancel(int id) => Cancel(null, id);
        public void Cancel(string tag, int id) { lock (active) active.Remove((tag, id)); }
        /// <summary>
        /// Tags are left out of the returned entries.
        /// </summary>
        public StatusBarNotification[] GetActiveNotifications() { lock (active) return active.Select(p => new StatusBarNotification(p.Key.Item2, p.Value)).ToArray(); }
    }

    [Flags] public enum PendingIntentFlags { CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }
    // Sending one (a tap on its notification) hands its intent to the running activity of its class through OnNewIntent
    // (the app's activity is single-instance), else starts it as StartActivity does.
    public class PendingIntent : Java.Lang.Object
    {
        Intent intent;
        /// <summary>
        /// The request code and flags are ignored, and each call makes a new object, where Android
        /// reuses a matching PendingIntent according to the flags.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { intent = intent };
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
        public void Send()
        {
            var a = Application.CurrentActivity;
            if (a != null && a.GetType() == intent.ComponentType) Xamarin.Forms.Forms.Loop.Post(_ => a.PerformNewIntent(intent), null);
            else Activity.Launch(intent, null, 0);
        }
    }

    // Dialogs have no screen here: showing one prints it.
    public class AlertDialog : Java.Lang.Object
    {
        string title, message;
        public bool IsShowing { get; private set; }
        public void SetTitle(string t) => title = t;
        public void SetMessage(string m) => message = m;
        public void SetIcon(int icon) { }
        /// <summary>
        /// The buttons are discarded, so their handlers never run.
        /// </summary>
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) { }
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) { }
        public void Show() { IsShowing = true; Console.WriteLine($"[Dialog] {title}: {message}"); }
        public void Hide() => IsShowing = false;
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            /// <summary>
            /// The builder keeps nothing, so Create always gives an empty dialog.
            /// </summary>
            public AlertDialog Create() => new AlertDialog();
        }
    }
    public class DialogClickEventArgs : EventArgs { }
    public class TimePickerDialog : AlertDialog { }
}
