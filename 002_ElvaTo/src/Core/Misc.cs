/*
 * Static helpers with no state apart from the shared Rand. They cover log export and zipping,
 * format-string and color conversion, masking of secrets, Xamarin.Forms binding shortcuts, tasks
 * that cancel each other on failure, and searching the element tree for a page or navigation.
 */
using Net.Shared.Interfaces;
using OxyPlot;
using OxyPlot.Axes;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Element = Xamarin.Forms.Element;

namespace ElvaTo.Core
{
    public static class Misc
    {
        public static readonly Random Rand = new Random();

        /// <summary>
        /// Returns null when no ILogManager is registered. The zip name replaces spaces and dots in
        /// the version name with underscores and appends the current date as ddMMyy, so "App 1.2"
        /// gives "App_1_2_" followed by six digits.
        /// </summary>
        public static string ExtractLogs()
        {
            return
            DependencyService
                .Get<ILogManager>()?
                .ZipLogFiles(string.Format("{0}_{1:ddMMyy}.zip",
                    AppConfiguration.Config.FullVersionName.Replace(' ', '_').Replace('.', '_'),
                    DateTime.Now));
        }

        /// <summary>
        /// Deletes any existing archive first, because ZipArchiveMode.Create cannot open an
        /// existing file. Only files directly inside sourcePath are added; subfolders are not
        /// entered.
        /// </summary>
        public static void Compress(string sourcePath, string destinationZipPath)
        {
            if (File.Exists(destinationZipPath))
            {
                File.Delete(destinationZipPath);
            }

            using (var archive = ZipFile.Open(destinationZipPath, ZipArchiveMode.Create))
            {
                CompressFiles(sourcePath, archive);
            }
        }

        /// <summary>
        /// Throws ArgumentException for a missing folder and skips .zip files, so an archive
        /// written into the same folder is not packed into itself. With parent "logs", a file a.txt
        /// becomes the entry logs/a.txt.
        /// </summary>
        static void CompressFiles(string dir2zip, ZipArchive zip, HashSet<string> foldersToExclude = null, string parent = "")
        {
            if (!Directory.Exists(dir2zip))
            {
                throw new ArgumentException("Directory given does not exists. [" + dir2zip + "]");
            }

            var dirInfo = new DirectoryInfo(dir2zip);
            foreach (var fi in dirInfo.GetFiles())
            {
                if (Path.GetExtension(fi.Name) == ".zip") continue;

                var filePath = string.IsNullOrEmpty(parent) ? fi.Name : parent + "/" + fi.Name;

                zip.CreateEntryFromFile(fi.FullName, filePath);
            }
        }

        /// <summary>
        /// Стандартное преобразование строки Формат в строку C# (если пусто, то null) 
        /// </summary>
        public static string ConvertFormatString(this string svFormat)
        {
            if (string.IsNullOrEmpty(svFormat))
                return null;

            if (svFormat == "#u")
                return null;
            else
            {
                // The output always starts with an extra "#". A "#" followed by a letter is
                // dropped, and one before "." or after the point becomes "0". "0" and "." are
                // copied and other characters vanish, so "##.00" gives "##0.00" and "#.##" gives
                // "#0.00".
                StringBuilder sb = new StringBuilder("#");
                bool isAfterPoint = false;
                for (int i = 0; i < svFormat.Length; i++)
                {
                    if (svFormat[i] == '#')
                    {
                        if (i + 1 < svFormat.Length && char.IsLetter(svFormat[i + 1]))
                            continue;
                        if (i + 1 < svFormat.Length && svFormat[i + 1] == '.')
                            sb.Append("0");
                        else
                            sb.Append(isAfterPoint ? "0" : "#");
                    }
                    if (svFormat[i] == '0')
                        sb.Append("0");
                    if (svFormat[i] == '.')
                    {
                        sb.Append(".");
                        isAfterPoint = true;
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Convert Xamarin.Forms.Color to uint
        /// </summary>
        public static uint ToUInt(this Xamarin.Forms.Color color)
        {
            // Channels in 0..1 are scaled to 0..255, truncated and packed as ARGB. Opaque red
            // gives 0xFFFF0000: the int turns negative, and the uint cast keeps the bits.
            int a = (int)(color.A * 255);
            int r = (int)(color.R * 255);
            int g = (int)(color.G * 255);
            int b = (int)(color.B * 255);
            return (uint)((a << 24) | (r << 16) | (g << 8) | (b << 0));
        }

        /// <summary>
        /// Spoil sensitive data
        /// </summary>
        public static string HideSensitiveData(this string sensitiveData)
        {
            if (string.IsNullOrEmpty(sensitiveData))
                return "***";

            // Keeps a third of the length, at most 5 characters, and pads with "*" to the full
            // length, at most 15. For example, "password123" becomes "pas********", and strings
            // under three characters become "***".
            var countNotObsolete = Math.Min(5, sensitiveData.Length / 3);

            if (countNotObsolete == 0)
                return "***";

            var countObsolete = Math.Min(15, sensitiveData.Length); // We can use Max count of obsolete
            return sensitiveData.Substring(0, countNotObsolete).PadRight(countObsolete, '*');
        }

        /// <summary>
        /// Swallows every exception from func and returns defaultValue, without logging it.
        /// </summary>
        public static T TryGet<TObj, T>(this TObj state, Func<TObj, T> func, T defaultValue = default)
        {
            try
            {
                return func(state);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // If min is greater than max, values below min give min and all others give max.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        public static string AsHtml(this string message)
        {
            return $"<html><body>{message}</body></html>";
        }

        public static WebViewSource AsHtmlSource(this string message)
        {
            return new HtmlWebViewSource() { Html = AsHtml(message) };
        }

        /// <summary>
        /// Returns the view so calls can be chained. The two overloads below build a Binding with
        /// the given source and either a converter or a mode.
        /// </summary>
        public static T Bind<T>(this T view, BindableProperty property, Binding binding) where T : BindableObject
        {
            view.SetBinding(property, binding);
            return view;
        }

        public static T Bind<T>(this T view, BindableProperty property, string path, object source, IValueConverter converter) where T : BindableObject
        {
            return Bind(view, property, new Binding(path) { Source = source, Converter = converter });
        }

        public static T Bind<T>(this T view, BindableProperty property, string path, object source, BindingMode mode = BindingMode.Default) where T : BindableObject
        {
            return Bind(view, property, new Binding(path) { Source = source, Mode = mode });
        }

        public static T Apply<T>(this T view, Action<T> action)
        {
            action(view);
            return view;
        }

        /// <summary>
        /// All functions share one token. When any task faults, the token is cancelled so the
        /// others can stop; WhenAll still waits for every task and then rethrows the failures.
        /// </summary>
        public static async Task RunSimultaniously(params Func<CancellationToken, Task>[] tasks)
        {
            var cts = new CancellationTokenSource();
            try
            {
                await Task.WhenAll(tasks.Select(f =>
                {
                    CancellationToken token = cts.Token;
                    Task t = f(token);
                    return t.ContinueWith(q =>
                    {
                        if (q.IsFaulted) cts.Cancel(true);
                        return q;
                    }).Unwrap();
                }));
            }
            finally
            {
                // ReSharper disable once UseNullPropagation
                if (cts != null)
                {
                    cts.Dispose();
                }
            }
        }

        public static string GetBranch(string fullVarName)
        {
            // Cuts at the last dot, so "A.B.C" gives "A.B". Null, a name without a dot, or one
            // whose only dot is first gives an empty string.
            var index = fullVarName?.LastIndexOf('.') ?? -1;

            return index < 1
                ? string.Empty
                : fullVarName.Substring(0, index);
        }

        public static INavigation FindNavigation(this Element e)
        {
            var element = e as VisualElement ?? FindParent<VisualElement>(e);

            return element?.Navigation;
        }

        public static Page FindPage(this Element e)
        {
            var page = e as Page;

            return page ?? FindParent<Page>(e);
        }

        /// <summary>
        /// Checks ancestors only, never e itself, and recurses up the Parent chain until it finds a
        /// T or reaches the root and returns null.
        /// </summary>
        public static T FindParent<T>(this Element e) where T : Element
        {
            if (e != null)
            {
                var page = e.Parent as T;
                return page ?? FindParent<T>(e.Parent);
            }

            return null;
        }
    }
}
