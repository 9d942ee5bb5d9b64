using System;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Names the resource text that describes an enum value or a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public sealed class DescriptionAttribute : Attribute
    {
        public string ResourceKey { get; set; }

        /// <summary>
        /// The localized text of ResourceKey.
        /// </summary>
        public string Description => Net.Shared.Helpers.Resources.GetString(ResourceKey);

        /// <summary>
        /// The localized text the enum value's DescriptionAttribute names; null when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value) => AttributeHelper.GetEnumAttribute<DescriptionAttribute>(value.GetType(), value)?.Description;
    }
}
