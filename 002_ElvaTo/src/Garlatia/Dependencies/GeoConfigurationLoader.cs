/*
 * Downloads a geo configuration and then a list of known tags for one server host, using the
 * geolocation web client. The configuration is cached per host in Storage, and the tags go into
 * the GarlatiaKnownTagsStorage singleton. LoadAsync is the entry point: it skips the network while
 * the shared stopwatch is under GeoTagsUpdatePeriod and both caches hold data for the host.
 * Otherwise it fetches the configuration first, and fetches tags only when that succeeded. Each
 * failure path clears the host's tags and calls RefreshTags so the environment sees the change.
 * Exceptions other than NotSupportedException are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Models;
using ElvaTo.Garlatia.Models;
using ElvaTo.WebServices;

namespace ElvaTo.Garlatia.Dependencies
{
    public class GeoConfigurationLoader : IGeoConfigurationLoader
    {
        public GeoConfigurationStorage Storage { get; private set; }
        GarlatiaEnvironment _garlatiaEnvironment;

        /// <summary>
        /// One stopwatch serves every host, so a load for one host restarts the timer that others
        /// are checked against. A never-started stopwatch reads 0 ms, so on a first call only
        /// IsLoaded decides whether the download is skipped.
        /// </summary>
        private Stopwatch _loaderWatch = new Stopwatch();
        public GeoConfigurationLoader() : this(Kernel.Get<GarlatiaEnvironment>(true))
        {
        }

        public GeoConfigurationLoader(GarlatiaEnvironment garlatiaEnvironment)
        {
            // The environment is required because every tag change below ends with RefreshTags on
            // it.
            _garlatiaEnvironment = garlatiaEnvironment ?? throw new ArgumentNullException("garlatiaEnvironment"); 
            Storage = new GeoConfigurationStorage();
        }


        /// <summary>
        /// Returns the result of Storage.Update when the server sends a configuration. Returns
        /// false after clearing the host's entry when the result is null or NotSupportedException
        /// is thrown. Any other exception clears the entry, is logged and is rethrown.
        /// </summary>
        async Task<bool> DownloadGeoConfig(TaldaTec server)
        {
            
            try
            {
                WebServices.GeoServices.GeoLocation.GeoLocationWebClient geolocationSvc = new WebServices.GeoServices.GeoLocation.GeoLocationWebClient(server.Authenticator, server.RegistryService);
                GeoConfigurationModel config = await geolocationSvc.GetConfiguration(server.LifeToken);
                if (config != null)
                {
                    Messager.LogDebug("[ENVIRONMENT]"  ,"Download GeoConfiguration finished");
                    return Storage.Update(server.Hostname, config);
                  }
                Storage.Clear(server.Hostname);
                return false;
            }
            catch (System.NotSupportedException)
            {
                Storage.Clear(server.Hostname);
                return false;
            }
            catch (Exception e)
            {
                Messager.LogError("[ENVIRONMENT]", " Download GeoConfiguration error: " + e.Message);
                Storage.Clear(server.Hostname);
                throw;
            }

        }
        

        /// <summary>
        /// Download the server tags to add to client configuration
        /// </summary>
        async Task<bool> DownloadGeoTags(TaldaTec server)
        {
            // A non-null list, even an empty one, is registered and counts as success. A null list
            // or NotSupportedException clears the host's tags and returns false.
            try
            {
                WebServices.GeoServices.GeoLocation.GeoLocationWebClient geolocationSvc = new WebServices.GeoServices.GeoLocation.GeoLocationWebClient(server.Authenticator, server.RegistryService);
                List<TemporaryObject> tags = await geolocationSvc.GetTags(server.LifeToken);
                if (tags != null)
                {
                    Messager.LogDebug("[ENVIRONMENT]" , $"Download KnownTags Configuration finished: { tags.Count } tags downloaded");
                    // Tags are stored before RefreshTags so that the refresh reads the new set.
                    Singleton<GarlatiaKnownTagsStorage>.Instance.RegisterKnownTags(server.Hostname, tags);
                    _garlatiaEnvironment.RefreshTags();
                    return true;
                }
                else
                {
                    Singleton<GarlatiaKnownTagsStorage>.Instance.ClearKnownTags(server.Hostname);
                    _garlatiaEnvironment.RefreshTags();
                }
                return false;
            }
            catch (System.NotSupportedException)
            {
                Singleton<GarlatiaKnownTagsStorage>.Instance.ClearKnownTags(server.Hostname);
                _garlatiaEnvironment.RefreshTags();
                return false;
            }
            catch (Exception e)
            {
                 Messager.LogError("[ENVIRONMENT]", $" Download KnownTags Configuration error: {e.Message } || { e.StackTrace}");
                Singleton<GarlatiaKnownTagsStorage>.Instance.ClearKnownTags(server.Hostname);
                _garlatiaEnvironment.RefreshTags();
                throw;
            }

        }

        /// <summary>
        /// A host counts as loaded only when both the configuration and the known tags are present;
        /// either one alone forces a new download.
        /// </summary>
        bool IsLoaded(string endpoint)
        {

            return Storage.Get(endpoint) != null && Singleton<GarlatiaKnownTagsStorage>.Instance.HasKnownTags(endpoint);
           }
       


        public async Task<bool> LoadAsync(TaldaTec server)
        {
            
            try
            {
                // Example: with a period of 60000 and 20000 ms elapsed, a loaded host returns true
                // with no request. At 60000 ms or more, the download always runs.
                if (_loaderWatch.ElapsedMilliseconds < AppConfiguration.Config.GeoTagsUpdatePeriod && IsLoaded(server.Hostname))
                {
                    
                    return true;
                }

                Messager.LogDebug("[ENVIRONMENT]", "DownloadConfiguration requested");
            

                // Configuration comes first; tags are requested only if the configuration was
                // stored, so a failed configuration leaves the tag download out entirely.
                bool configurationLoaded = await DownloadGeoConfig(server);

                if (configurationLoaded)
                {
                    configurationLoaded = await DownloadGeoTags(server);
                }
                

                if (!configurationLoaded)
                {
                    // Covers the case where the configuration failed and tags were never fetched,
                    // so tags from an earlier load are not left in place.
                    Singleton<GarlatiaKnownTagsStorage>.Instance.ClearKnownTags(server.Hostname);
                    _garlatiaEnvironment.RefreshTags();

                    
                   
                }
                // Restarted even after a failed load, so a failure is not retried until the period
                // passes unless IsLoaded is false; the method returns whether the load succeeded.
                _loaderWatch.Restart();
                return configurationLoaded;
            }
            catch (Exception e)
            {
                
                // The stopwatch is not restarted on this path, so the next call again depends only
                // on the elapsed time and IsLoaded.
                Singleton<GarlatiaKnownTagsStorage>.Instance.ClearKnownTags(server.Hostname);
                _garlatiaEnvironment?.RefreshTags();

                Messager.LogError("[ENVIRONMENT]", " DownloadConfiguration error: " + e.Message);
                throw;

            }

        }
        /// <summary>
        /// Removes only the cached configuration; the host's known tags in the singleton are left
        /// as they are.
        /// </summary>
        public void Cleanup(TaldaTec server)
        {
                Storage?.Clear(server.Hostname);
        }

    }
}
