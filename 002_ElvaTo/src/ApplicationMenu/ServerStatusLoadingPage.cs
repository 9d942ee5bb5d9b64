/*
 * A loading page that shows the localized loading label and adds nothing else.
 */
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.ApplicationMenu
{
    public class ServerStatusLoadingPage : ElvaTo.CustomControls.LoadingPage
    {
        public ServerStatusLoadingPage()
            : base(AppResources.LabelLoading)
        {
        }
    }
}
