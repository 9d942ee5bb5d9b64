/*
 * Bridges Android and .NET cultures: GetCurrentCultureInfo turns the device's default Java locale
 * into a CultureInfo, and SetLocale applies a culture to the calling thread, both logging the
 * result.
 */
using System.Globalization;
using System.Threading;
using Net.Shared.Helpers;
using ElvaTo.Helpers;

namespace ElvaTo.Lib.Droid.Helpers
{
    public class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            // Only the current thread changes; other threads keep their own cultures.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            Messager.LogInfo("[LOCALIZATION]", $"SetLocale: {ci}");
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default;
            Messager.LogInfo("[LOCALIZATION]", $"Current Android locale is: {androidLocale}");

            CultureInfo cultureInfo = null;
            // Tries language plus country, then language alone, then English; a de_CH locale tries
            // de-CH, then de if that is unknown.
            try
            {
                cultureInfo = new CultureInfo(androidLocale.Language + "-" + androidLocale.Country);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    cultureInfo = new CultureInfo(androidLocale.Language);
                }
                catch (CultureNotFoundException)
                {
                    cultureInfo = new CultureInfo("en"); // We definitely know that new CultureInfo will not throw this exception with parameter "en"
                }
            }
            Messager.LogInfo("[LOCALIZATION]", $"Current .NET culture is: {cultureInfo}");
            return cultureInfo;
        }
    }
}
