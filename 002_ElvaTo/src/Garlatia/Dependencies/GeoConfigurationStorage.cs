/*
 * Keeps one GeoConfigurationModel per endpoint in a concurrent dictionary that compares keys
 * case-insensitively under the current culture, so "Host.A" and "host.a" share an entry.
 */
using System.Collections.Concurrent;

using Newtonsoft.Json;

using ElvaTo.Helpers;

using ElvaTo.Garlatia.Models;

namespace ElvaTo.Garlatia.Dependencies
{
    public class GeoConfigurationStorage
    {
        private readonly ConcurrentDictionary<string, GeoConfigurationModel> _configurations = new ConcurrentDictionary<string, GeoConfigurationModel>(System.StringComparer.CurrentCultureIgnoreCase);
        public GeoConfigurationModel Get(string endPoint)
        {
            // An unknown endpoint yields null, which GeoConfigurationLoader.IsLoaded treats as not
            // loaded.
            if (!_configurations.TryGetValue(endPoint, out GeoConfigurationModel configModel))
            {
                return null;
            }
            return configModel;
        }



        public void Clear(string endPoint)
        {

            // Removing a key that is absent is a no-op.
            _configurations.TryRemove(endPoint, out GeoConfigurationModel configModel);
 



        }
        /// <summary>
        /// Overwrites any existing entry. Returns false only if the indexer throws, for example on
        /// a null key.
        /// </summary>
        public bool Update(string endPoint, GeoConfigurationModel config)
        {
            try
            {
                _configurations[endPoint] = config; ;
                return true;
            }
            catch
            {
                return false;
            }
        }

 
    }
}
