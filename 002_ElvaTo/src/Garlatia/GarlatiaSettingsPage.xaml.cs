/*
 * Builds the settings tabs: on Android an adapters tab is added first, then the environment tab is
 * added on every platform.
 */
using ElvaTo.CustomControls;
using ElvaTo.Garlatia;
using ElvaTo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia
{
    public class GarlatiaSettingsPage : RootTabbedPage
    {
        public GarlatiaSettingsPage()
        {
            if (Device.RuntimePlatform == "Android")
            {
                this.Children.Add(new AdaptersPage());
            }
            this.Children.Add(new EnvironmentPage());
        }
    }
}
