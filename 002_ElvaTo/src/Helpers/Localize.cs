/*
 * Only on iOS and Android, gets the culture from the ILocalize service and applies it to both
 * AppResources lookups and the platform locale. A null service or a null culture leaves both
 * unchanged.
 */
using System.Globalization;
using Net.Shared;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.Helpers
{
    public static class Localize
    {
        public static void InitCurrentCulture()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var localize = Kernel.Get<ILocalize>(false);
                var culture = (CultureInfo)localize?.GetCurrentCultureInfo();
                if (culture == null)
                    return;
                AppResources.Culture = culture;
                localize.SetLocale(culture);
            }
        }
    }
}
