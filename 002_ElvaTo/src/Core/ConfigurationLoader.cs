/*
 * Provides one shared instance holding a log and a geo configuration loader, each built on first
 * access through Lazy and reused after that.
 */
using Net.Shared.Property;
using System;
using ElvaTo.Logging.Interfaces;
using ElvaTo.Logging.Dependencies;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Garlatia.Dependencies;

namespace ElvaTo.Core
{
    public class ConfigurationLoader : Singleton<ConfigurationLoader>
    {
        private Lazy<ILogConfigurationLoader> LazyLogConfigurationLoader;
        private Lazy<IGeoConfigurationLoader> LazyGeoConfigurationLoader;

        public ILogConfigurationLoader LogConfigurationLoader { get => LazyLogConfigurationLoader.Value; }
        public IGeoConfigurationLoader GeoConfigurationLoader { get => LazyGeoConfigurationLoader.Value; }

        /// <summary>
        /// Lazy's default thread-safety mode means that concurrent first access still builds only
        /// one loader of each kind.
        /// </summary>
        public ConfigurationLoader()
        {
            LazyLogConfigurationLoader = new Lazy<ILogConfigurationLoader>(() => { return new LogConfigurationLoader(); });
            LazyGeoConfigurationLoader = new Lazy<IGeoConfigurationLoader>(() => { return new GeoConfigurationLoader(); });
        }
    }
}
