using System;
using System.Reflection;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Reads attributes from enum values.
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// The attribute on the field of value, or null when the value has no such field or attribute.
        /// </summary>
        public static T GetEnumAttribute<T>(Type enumType, object value) where T : Attribute
        {
            var name = Enum.GetName(enumType, value);
            return name == null ? null : enumType.GetRuntimeField(name)?.GetCustomAttribute<T>();
        }
    }
}
