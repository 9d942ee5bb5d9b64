using System.Globalization;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// The device's current culture.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
