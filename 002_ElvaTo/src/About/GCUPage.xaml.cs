/*
 * Shows a markdown document read from app assets and lets the user accept it once they have
 * scrolled near its end. A static cache resolves which asset to show by trying several candidate
 * file names in order, and it is refreshed each time the page appears. Accepting stores the file
 * name, the UTC time and a hash of the content in the app configuration, then raises Accepted. The
 * share actions copy either a PDF asset with the same base name or the markdown text to a
 * temporary file and pass it to the platform share or email UI. The page subscribes to a static
 * theme event in its constructor and unsubscribes in Dispose.
 */
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AppResources = ElvaTo.Resources.AppResources;

namespace ElvaTo.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GCUPage : RootPage, IDisposable
    {
        #region Constructor

        /// <summary>
        /// A modal page shows the logo and the inline share button and uses custom padding. A
        /// non-modal page instead gets a secondary toolbar item wired to the same share handler.
        /// </summary>
        public GCUPage(bool isModal)
        {
            InitializeComponent();

            logoIcon.IsVisible = isModal;
            shareButton.IsVisible = isModal;

            if (isModal)
            {
                CustomPadding = true;
                Padding = new Thickness(0, 48, 0, 20);
            }
            else
            {
                ToolbarItem shareItem = new ToolbarItem
                {
                    Text = AppResources.ButtonShare,
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 1
                }.SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty, "share.png", "share_dark.png");
                shareItem.Clicked += ShareButton_Clicked;
                ToolbarItems.Add(shareItem);
            }

            // The accept button starts disabled, and only MdView_Scrolled enables it. If the
            // document was already accepted, the button is hidden and the label shows the
            // acceptance time in local time, using the full date/time pattern "F".
            acceptButton.IsEnabled = false;
            mdView.UpdateTheme();
            if (AppConfiguration.Config.IsGCUAccepted)
            {
                acceptButton.IsVisible = false;
                acceptedLabel.Text = string.Format(AppResources.LabelAcceptedAt, AppConfiguration.Config.GCUAcceptedDate.ToLocalTime().ToString("F"));
                acceptedLabel.IsVisible = true;
            }
            else
            {
                acceptButton.IsVisible = true;
                acceptedLabel.IsVisible = false;
            }
            mdView.Scrolled += MdView_Scrolled;

            // ThemeChanged is static, so it keeps a reference to this page until Dispose removes
            // the handler.
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> Accepted;

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            // Refreshing the cache first makes the lookup run again with the current UI culture
            // and acceptance state. Item2 holds the content and Item1 holds the file name.
            GCUCache.UpdateCache();
            mdView.Markdown = GCUCache.Value.Item2;
            base.OnAppearing();
        }

        #endregion

        /// <summary>
        /// True when some candidate file yielded non-blank content. Otherwise the cache holds the
        /// default tuple, whose content is null.
        /// </summary>
        public static bool GCUExists => !string.IsNullOrWhiteSpace(GCUCache.Value.Item2);

        /// <summary>
        /// Candidates are tried in this order: the previously accepted file (only once accepted),
        /// the client format filled with the culture name, then with the region name, and finally
        /// the fallback name used unformatted. For example, a format of "x_{0}.md" under "fr-FR"
        /// gives "x_fr-FR.md" and then "x_FR.md". The first non-empty content wins. A missing asset
        /// service, a blank format or no readable file all yield (null, null).
        /// </summary>
        private static Cached<(string, string)> GCUCache { get; } = new Cached<(string, string)>(() =>
        {
            try
            {
                IAssetService service = DependencyService.Get<IAssetService>();
                if (service == null) { return default; }
                if (string.IsNullOrWhiteSpace(AppConfiguration.Config.ClientGCUFileFormat))
                { return default; }
                string[] filenames = new string[]
                {
                    AppConfiguration.Config.IsGCUAccepted ? AppConfiguration.Config.GCUAcceptedFile : null,
                    string.Format(AppConfiguration.Config.ClientGCUFileFormat, CultureInfo.CurrentUICulture.Name),
                    GetRegionalGCUFile(),
                    AppConfiguration.Config.ClientGCUFallbackFormat
                };
                foreach (string filename in filenames)
                {
                    if (!string.IsNullOrEmpty(filename))
                    {
                        string content = service?.TryReadAsString(filename);
                        if (!string.IsNullOrEmpty(content))
                        {
                            return (filename, content);
                        }
                    }
                }
                return default;
            }
            catch (Exception e)
            {
                throw e;
            }
        });

        /// <summary>
        /// RegionInfo throws for neutral or empty culture names such as "fr". The catch turns that
        /// into null, and the cache lookup then skips this candidate.
        /// </summary>
        private static string GetRegionalGCUFile()
        {
            try
            {
                RegionInfo retInfo = new RegionInfo(CultureInfo.CurrentUICulture.Name);
                return string.Format(AppConfiguration.Config.ClientGCUFileFormat, retInfo.Name);
            }
            catch { }
            return null;
        }

        private void MdView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Enables acceptance once the scroll offset is within 100 units of the bottom. For
            // example, with a content height of 2000 and a view height of 600, any ScrollY of 1300
            // or more qualifies. Nothing here disables the button again.
            if (mdView.ContentSize.Height - mdView.Height - 100 <= e.ScrollY)
            {
                acceptButton.IsEnabled = true;
            }
        }

        private void AppHexColors_ThemeChanged(object sender, EventArgs e)
        {
            mdView?.UpdateTheme();
        }

        private void AcceptButton_Clicked(object sender, EventArgs e)
        {
            // The guard keeps repeat clicks from overwriting the stored record and from raising
            // Accepted more than once.
            if (!AppConfiguration.Config.IsGCUAccepted)
            {
                AppConfiguration.Config.GCUAcceptedFile = GCUCache.Value.Item1;
                AppConfiguration.Config.GCUAcceptedDate = DateTime.UtcNow;
                AppConfiguration.Config.GCUAcceptedContent = DependencyService.Get<IHashService>().Hash(GCUCache.Value.Item2);
                Accepted?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void Dispose()
        {
            AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
            base.Dispose();
        }

        /// <summary>
        /// Exceptions from an async void handler would otherwise escape, so they are reported
        /// through Messager here.
        /// </summary>
        private async void ShareButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await OnShare();
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        private async Task OnSendEmail()
        {
            IFileService fs = Kernel.Get<IFileService>(true);
            // The temporary copy is named after the cached file name, and its content is written
            // as UTF-8 before it is attached.
            string filename = fs.GetFilePath(GCUCache.Value.Item1, FileNature.Temporary);
            fs.SaveFile(filename, Encoding.UTF8.GetBytes(GCUCache.Value.Item2));
            var message = new EmailMessage
            {
                Subject = AppResources.MenuGCU,
                Body = GCUCache.Value.Item1,
                Attachments = { new EmailAttachment(filename) }
            };
            await Email.ComposeAsync(message);
        }

        private async Task OnShare()
        {
            IFileService fs = Kernel.Get<IFileService>(true);
            // Looks for a PDF asset with the same base name as the shown document. If opening or
            // copying it throws, the markdown text is written to a temporary file instead and
            // shared in its place.
            string pdfasset = System.IO.Path.ChangeExtension(GCUCache.Value.Item1, ".pdf");
            string pdf;
            try
            {
                using (var input = DependencyService.Get<IAssetService>()?.ReadAsStream(pdfasset))
                {
                    pdf = fs.GetFilePath(pdfasset, FileNature.Temporary);
                    await fs.WriteFileAsync(input, null, pdf, null);
                }
            }
            catch
            {
                pdf = fs.GetFilePath(GCUCache.Value.Item1, FileNature.Temporary);
                fs.SaveFile(pdf, Encoding.UTF8.GetBytes(GCUCache.Value.Item2));
            }
            // Whichever temporary file was produced is shared, titled with the page title.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = Title,
                File = new ShareFile(pdf)
            });
        }
    }
}
