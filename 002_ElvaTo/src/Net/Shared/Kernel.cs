using System;
using System.Collections.Concurrent;

namespace Net.Shared
{
    /// <summary>
    /// The app's service locator: one instance per registered type.
    /// </summary>
    public static class Kernel
    {
        private static readonly ConcurrentDictionary<Type, object> Dependencies = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// Registers the instance under T; a null instance registers nothing.
        /// </summary>
        public static void InitializeDependency<T>(T instance)
        {
            if (instance != null)
                Dependencies[typeof(T)] = instance;
        }

        /// <summary>
        /// Returns the instance registered under T, or null; throws when it is missing and required.
        /// </summary>
        public static T Get<T>(bool required = true)
        {
            if (Dependencies.TryGetValue(typeof(T), out var instance))
                return (T)instance;
            if (required)
                throw new InvalidOperationException($"No dependency registered for {typeof(T).Name}");
            return default(T);
        }

        public static void Cleanup()
        {
            Dependencies.Clear();
        }
    }
}
