using ElvaTo.Helpers;

namespace ElvaTo.Core.Helpers
{
    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// The localized text the value's DescriptionAttribute names; null when it has none.
        /// </summary>
        public static string GetEnumDescription<T>(this T value) where T : struct
            => AttributeHelper.GetEnumAttribute<DescriptionAttribute>(typeof(T), value)?.Description;
    }
}
