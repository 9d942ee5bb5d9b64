/*
 * Builds the About screen's menu and turns each tapped entry into an action: a pushed page for
 * GCU, third-party notices or the privacy policy, or zipping and sharing the app logs. The
 * third-party entry reads a notices text asset, parses it into component records with
 * ParseThirdPartyComponents, and renders them as markdown for a MarkdownPage. Errors raised by any
 * menu action are caught in the click handler and shown to the user.
 */
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.Pages.BrareTro;
using ElvaTo.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace ElvaTo.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : RootPage
    {
        public AboutPage()
        {
            InitializeComponent();

            // The GCU entry is null when GCUPage.GCUExists is false, and OfType<string> drops
            // nulls, so the menu holds either three or four entries.
            itemListView.ItemsSource = new List<string>
            {
                GCUPage.GCUExists ? AppResources.MenuGCU : null,
                AppResources.MenuThirdParty,
                AppResources.MenuPrivacyPolicy,
                AppResources.MenuTroubleshooting
            }.OfType<string>().ToList();
        }

        private async void ContextActionsCell_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The tapped cell's BindingContext is the menu string itself, so dispatch works by
                // comparing it against the same resource strings used to build the list.
                var cell = ((sender as CustomControls.Cells.ContextActionsCell)?.BindingContext as string);

                if (cell == AppResources.MenuGCU)
                {
                    await Navigation.PushAsync(new GCUPage(false));
                }
                else if (cell == AppResources.MenuThirdParty)
                {
                    await Navigation.PushAsync(new MarkdownPage()
                    {
                        Title = AppResources.MenuThirdParty,
                        Markdown = LoadThirdPartyComponentsAsMarkdown()
                    });
                }
                else if (cell == AppResources.MenuPrivacyPolicy)
                {
                    await Navigation.PushAsync(new BrareTroPage(new Uri(@"https://www.vendor.example/legal/privacy-policy")) { Title = AppResources.MenuPrivacyPolicy });                    
                }
                else if (cell == AppResources.MenuTroubleshooting)
                {
                    // zip log files
                    var logsFile = Misc.ExtractLogs();
                    // A missing zip throws here and ends up in the catch below, which reports it
                    // instead of asking to share.
                    if (logsFile == null || !File.Exists(logsFile))
                    {
                        throw new Exception(AppResources.ExceptionExtractLogs);
                    }

                    // Logs are only shared after the user confirms; declining leaves the zip
                    // created but unshared.
                    if (await Net.Shared.Helpers.Messager.Question(AppResources.QuestionShareLogs))
                    {
                        // share zip file
                        ShareFileRequest request = new ShareFileRequest();
                        request.Title = $"{AppResources.LabelLogs} {Core.AppConfiguration.Config.ClientDisplayName} {Core.AppConfiguration.Config.VersionText}";
                        request.File = new ShareFile(logsFile, "application/zip");
                        await Xamarin.Essentials.Share.RequestAsync(request);
                    }
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so any exception left uncaught here would not reach a
                // caller; every branch's failure is shown through the messenger instead.
                Net.Shared.Helpers.Messager.Error(ex);
            }
        }

        // acknowledgment licenses for bundled components
        private static string LoadThirdPartyComponentsAsMarkdown()
        {
            string txt;
            try
            {
                var path = Core.AppConfiguration.Config.ClientThirdPartyNoticesFileName;
                var assetService = Xamarin.Forms.DependencyService.Get<Interfaces.IAssetService>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance);
                txt = assetService?.TryReadAsString(path);
                // A null asset service also yields a null txt, so both a missing service and a
                // missing or empty asset end up in this exception.
                if (string.IsNullOrEmpty(txt)) throw new Exception($"Asset '{path}' not found");
            }
            catch (Exception ex)
            {
                // The error text is returned as the page content rather than thrown, so the
                // notices page still opens.
                return $"Unable to load: {ex.Message}";
            }

            // create an array from the bulk of text
            try
            {
                // If parsing or formatting throws, the catch below shows the unformatted asset
                // text instead.
                var comps = ParseThirdPartyComponents(txt);

                var sb = new StringBuilder($"# {AppResources.LabelThirdPartyTitle}");
                sb.AppendLine();
                sb.AppendLine(AppResources.LabelThirdPartyIntro);
                sb.AppendLine();

                foreach (var c in comps)
                {
                    // Example: Id "foo-lib" with Name "Foo" gives the heading "Foo [foo-lib]";
                    // when both are "Foo" it is just "Foo".
                    var prefix = c.Id == c.Name ? $"{c.Name}" : $"{c.Name} [{c.Id}]";
                    sb.AppendLine($"## **{prefix}**");
                    // The license sits in a fenced txt block, so markdown characters in it are
                    // shown literally.
                    sb.AppendLine("```txt");
                    sb.AppendLine(c.LicenseText);
                    sb.AppendLine("```");
                }

                return sb.ToString();
            }
            catch
            {
                // fallback to the raw text
                return txt;
            }
        }

        /// <summary>
        /// Each record is an id line, a name line, a repository line and a license-id line,
        /// followed by license lines up to a line starting with ten tildes. A blank id or name line
        /// stops parsing, and so does the end of the text.
        /// </summary>
        private static ThirdPartyComponent[] ParseThirdPartyComponents(string text)
        {
            var list = new List<ThirdPartyComponent>();
            using (var r = new StringReader(text))
            {
                while (r.Peek() >= 0)
                {
                    var id = r.ReadLine();
                    if (string.IsNullOrWhiteSpace(id)) break;

                    var name = r.ReadLine();
                    if (string.IsNullOrWhiteSpace(name)) break;

                    // At the end of the text these lines come back null and become empty strings.
                    var repo = r.ReadLine() ?? string.Empty;
                    var licenseId = r.ReadLine() ?? string.Empty;
                    var sb = new StringBuilder();
                    while (r.Peek() >= 0)
                    {
                        var licLine = r.ReadLine();
                        // Peek having returned at least zero means ReadLine returned a line here;
                        // the separator line is consumed but not added to the license text.
                        if (licLine.StartsWith("~~~~~~~~~~")) break;
                        sb.AppendLine(licLine);
                    }

                    // TrimEnd strips the trailing line break that AppendLine adds after the last
                    // license line.
                    list.Add(new ThirdPartyComponent(id, name, repo, licenseId, sb.ToString().TrimEnd()));
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Immutable record for one parsed component; only Id, Name and LicenseText are used when
        /// building the markdown.
        /// </summary>
        public class ThirdPartyComponent
        {
            public string Id { get; }
            public string Name { get; }
            public string RepositoryUrl { get; }
            public string LicenseId { get; }
            public string LicenseText { get; }

            public ThirdPartyComponent(string id, string name, string repositoryUrl, string licenseId, string licenseText)
            {
                Id = id;
                Name = name;
                RepositoryUrl = repositoryUrl;
                LicenseId = licenseId;
                LicenseText = licenseText;
            }
        }
    }
}
