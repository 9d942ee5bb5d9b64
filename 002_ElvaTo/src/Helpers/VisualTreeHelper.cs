/*
 * Extension methods for walking a Xamarin.Forms element tree. GetParent climbs Parent links, and
 * GetChildren descends through Content or Children properties found by reflection.
 */
using Xamarin.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ElvaTo.Helpers
{
    public static class VisualTreeHelper
    {
        /// <summary>
        /// The element itself counts: if it is already a T it is returned. Otherwise the climb ends
        /// with null at the root or on a null element.
        /// </summary>
        public static T GetParent<T>(this Element element) where T : Element
        {
            if (element is T)
            {
                return element as T;
            }
            return element?.Parent?.GetParent<T>();
        }

        /// <summary>
        /// Lazy depth-first search; the starting element itself is never yielded.
        /// </summary>
        public static IEnumerable<T> GetChildren<T>(this Element element) where T : Element
        {
            if (element == null)
                yield break;

            // An element with a Content property is treated as a single-child container, and its
            // Children property is never read, even when the content is null.
            var contentProperty = element.GetType().GetRuntimeProperties()?.FirstOrDefault(w => w.Name == "Content");
            if (contentProperty != null)
            {
                var child = contentProperty.GetValue(element) as Element;
                if (child != null)
                {
                    if (child is T)
                    {
                        yield return child as T;
                    }

                    foreach (var query in child.GetChildren<T>())
                    {
                        yield return query;
                    }
                }
                yield break;
            }

            // Otherwise any Children property is read as a plain IEnumerable and non-Element items
            // are skipped; with no such property, nothing is yielded.
            var enumerable = element.GetType().GetRuntimeProperties()?.FirstOrDefault(w => w.Name == "Children")?.GetValue(element) as IEnumerable;
            var children = enumerable?.OfType<Element>() ?? Enumerable.Empty<Element>();
            foreach (var child in children)
            {
                // A matching child is yielded but not searched further. This differs from the
                // Content branch, which yields a match and still descends into it.
                if (child is T)
                {
                    yield return child as T;
                    continue;
                }

                foreach (var query in child.GetChildren<T>())
                {
                    yield return query;
                }
            }
        }
    }
}
