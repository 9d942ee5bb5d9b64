/*
 * Creates T on the first read of Instance, under a lock so that concurrent first reads build only
 * one object; every later read takes the lock too. Each closed type, such as Singleton<A> and
 * Singleton<B>, has its own instance.
 */
namespace Net.Shared.Property
{
    /// <summary>
    /// One shared instance of T per process.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static readonly object Lock = new object();
        private static T _instance;
        private static bool _created;

        public static T Instance
        {
            get
            {
                lock (Lock)
                {
                    if (!_created)
                    {
                        _instance = new T();
                        _created = true;
                    }
                    return _instance;
                }
            }
        }
    }
}
