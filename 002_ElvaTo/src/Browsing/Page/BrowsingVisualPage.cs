/*
 * Supplies the optional visual tab for a branch by loading a web source from the server and
 * showing it in a web view. InitBranchMimic reports whether the tab has anything to show, and the
 * tabbed page adds the tab only on true. Dispose sets a flag so a load still in flight does not
 * attach a view afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using ElvaTo.Pages.BrareTro;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.Browsing.Page
{
    public class BrowsingVisualPage : ContentPage, IDisposable
    {
        private bool disposed;
        private WebContentView webView;
        private readonly TaldaTec _server;
        
        public BrowsingVisualPage(TaldaTec server)
        {
            IconImageSource = Device.RuntimePlatform == "Android" ? "" : "ToolbarMimic.png";
            Title = AppResources.TitleVisual;
            _server = server;
        }

        /// <summary>
        /// Example: branch ["Plant","Pump"] becomes the path "Plant.Pump"; a null branch is joined
        /// as no segments.
        /// </summary>
        public async Task<bool> InitBranchMimic(List<string> branch)
        {
            try
            {
                var branchPath = string.Join(".", branch ?? Enumerable.Empty<string>());

                var webViewSource = await WebContentView.LoadBranchSource(_server, branchPath);

                // The load is awaited, so the page may have been disposed meanwhile; in that case,
                // or when there is no source, no web view is created.
                if (disposed || webViewSource == null)
                {
                    return false;
                }

                webView = new WebContentView(_server);

                Content = webView;

                webView.LoadWebViewSource(webViewSource);
                
                return true;
            }
            catch (Exception e)
            {
                // Errors are logged and turned into false, so the visual tab just stays hidden.
                Messager.LogError("[WEBVIEW]", e, "InitBranchMimic failed");
                return false;
            }
        }

        /// <summary>
        /// Sets the flag before releasing the web view so an InitBranchMimic still awaiting its
        /// load returns false.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            webView?.Dispose();
            webView = null;
        }
    }
}
