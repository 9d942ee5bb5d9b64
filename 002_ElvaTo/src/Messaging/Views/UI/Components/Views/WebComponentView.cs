/*
 * Hosts a WebView 320 units high for a WebComponent binding context. InitComponent, the override
 * of the base hook, sets an optional hex background colour and a source that carries the URL and
 * extra request headers.
 */
using System.Linq;
using ElvaTo.Messaging.Views.UI.Components.Models;
using ElvaTo.Pages.BrareTro;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    /// <summary>
    /// Shows a web page, loaded with the component's extra request headers.
    /// </summary>
    public class WebComponentView : ComponentViewBase
    {
        readonly WebView webView = new WebView { HeightRequest = 320 };

        protected WebComponent Context => BindingContext as WebComponent;

        public WebComponentView()
        {
            Content = webView;
        }

        protected override void InitComponent()
        {
            if (!string.IsNullOrEmpty(Context.Color))
                webView.BackgroundColor = Color.FromHex(Context.Color);
            // Headers with null or empty keys are dropped before ToDictionary, but duplicate keys
            // still throw. Null Headers leaves the dictionary null.
            webView.Source = new SvUrlWebViewSource
            {
                Url = Context.Url,
                Headers = Context.Headers?.Where(h => !string.IsNullOrEmpty(h.Key)).ToDictionary(h => h.Key, h => h.Value)
            };
        }
    }
}
