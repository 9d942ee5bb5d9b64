// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: a Forms platform for a plain .NET process, with one "main thread".
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    // The platform's own attribute (Forms core has ExportEffect, Dependency and ResolutionGroupName).
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static MainLoop loop;
        internal static MainLoop Loop { get { lock (typeof(MainLoop)) return loop ??= new MainLoop(); } }
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            IsInitialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new Info();
            // The idiom is always Phone in this stub, whereas Xamarin.Forms on Android chooses
            // Phone or Tablet from the device's screen width.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            // No one to answer here: alerts, action sheets and prompts are printed and dismissed.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (p, a) => { Console.WriteLine($"[Alert] {a.Title}: {a.Message} [{a.Accept}|{a.Cancel}]"); a.SetResult(false); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (p, a) => { Console.WriteLine($"[ActionSheet] {a.Title}: {string.Join("|", a.Buttons)}"); a.SetResult(a.Cancel); });
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Forms), Page.PromptSignalName, (p, a) => { Console.WriteLine($"[Prompt] {a.Title}: {a.Message}"); a.SetResult(null); });
            // Forms finds [assembly: Dependency/ExportRenderer] in loaded assemblies: load all that the activity's assembly
            // needs (an app ships them all), e.g. Xamarin.Forms.Xaml, whose resource loader XAML style sheets use.
            if (activity != null) Load(activity.GetType().Assembly, new System.Collections.Generic.HashSet<string>());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        static void Load(Assembly a, System.Collections.Generic.HashSet<string> seen)
        {
            foreach (var n in a.GetReferencedAssemblies())
                if (seen.Add(n.Name))
                    try { Load(Assembly.Load(n), seen); } catch { }
        }

        /// <summary>Runs f on the main thread; the task ends when f's task ends.</summary>
        public static Task RunOnMainThread(Func<Task> f)
        {
            var t = new TaskCompletionSource<bool>();
            Loop.Post(async _ => { try { await f(); t.SetResult(true); } catch (Exception e) { t.SetException(e); } }, null);
            return t.Task;
        }

        internal sealed class MainLoop : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> q = new BlockingCollection<(SendOrPostCallback, object)>();
            public readonly Thread Thread;
            public MainLoop()
            {
                Thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var (d, s) in q.GetConsumingEnumerable())
                        try { d(s); } catch (Exception e) { global::Android.Runtime.AndroidEnvironment.Raise(e); }
                }) { IsBackground = true, Name = "main" };
                Thread.Start();
            }
            public override void Post(SendOrPostCallback d, object state) => q.Add((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread) { d(state); return; }
                Exception x = null;
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } catch (Exception e) { x = e; } finally { done.Set(); } }, state);
                    done.Wait();
                }
                if (x != null) throw x;
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>
        /// The screen sizes and scaling factor are fixed values in this stub, whereas Xamarin.Forms
        /// on Android reads them from the device's display metrics.
        /// </summary>
        sealed class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// This stub returns an empty dictionary, whereas the Android provider fills it with
            /// the system text styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class TimerTicker : Ticker
        {
            Timer t;
            /// <summary>
            /// Frames come from a fixed 16 ms timer posted to the main loop, whereas Android drives
            /// the ticker from its own animation frame callbacks.
            /// </summary>
            protected override void EnableTimer() => t = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { t?.Dispose(); t = null; }
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Loop.Thread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is always Light in this stub, whereas Android derives it from the device's
            /// night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);
            public Ticker CreateTicker() => new TimerTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 96;
                    default: return 14;
                }
            }
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// The cancellation token is ignored in this stub, whereas the Android service passes
            /// it to its HTTP request.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            /// <summary>
            /// This stub only prints the URI, whereas Android starts a view intent to open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[OpenUri] " + uri);
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer t = null;
                t = new Timer(_ => BeginInvokeOnMainThread(() => { if (callback()) t.Change(interval, Timeout.InfiniteTimeSpan); else t.Dispose(); }),
                    null, interval, Timeout.InfiniteTimeSpan);
            }
            public void QuitApplication() => Console.WriteLine("[QuitApplication]");
            /// <summary>
            /// This stub always reports a zero size, whereas Android measures the view's native
            /// renderer.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        // Files under the app's files folder.
        sealed class Store : IIsolatedStorageFile
        {
            static string P(string p) => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, p);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(P(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(P(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }
}
