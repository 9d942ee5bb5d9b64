using Net.Shared.Interfaces;

namespace Net.Shared.Helpers
{
    /// <summary>
    /// Localized texts through the registered IResourceManager.
    /// </summary>
    public static class Resources
    {
        public static string GetString(string resourceId)
        {
            return Kernel.Get<IResourceManager>(false)?.Get(resourceId) ?? resourceId;
        }

        /// <summary>
        /// Picks the plural form for count (zero, one, few: 2 to 4 except 12 to 14, else many); a
        /// missing form falls back to the next one given, and the text is formatted with count.
        /// </summary>
        public static string GetNumResource(int count, string zero, string one, string few = null, string many = null)
        {
            string text;
            if (count == 0 && zero != null)
                text = zero;
            else if (count == 1 && one != null)
                text = one;
            else if (count % 10 >= 2 && count % 10 <= 4 && (count % 100 < 12 || count % 100 > 14))
                text = few ?? many ?? one;
            else
                text = many ?? few ?? one;
            return (text ?? zero).TryFormat(count);
        }
    }
}
