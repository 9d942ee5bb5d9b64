/*
 * Reads a static property of resourceType by name and casts its value to T. A null argument or an
 * unknown property name returns default(T).
 */
using System;
using System.Reflection;

namespace ElvaTo.Helpers 
{
    public class ResourceHelper 
    {
        public static T GetResourceLookup<T>(Type resourceType, string resourceName)
        {
            if (resourceType == null || resourceName == null) return default(T);
            var property = resourceType.GetRuntimeProperty(resourceName);
            if (property != null) {
                return (T)property.GetValue(null, null);
            }
            return default(T);
        }
    }
}
