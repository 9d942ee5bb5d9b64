/*
 * Keeps a cache of log-list request parameters for each account. Get fetches the available log
 * lists from the historical-data web service, merges each list's event codes, adds lists not yet
 * cached and drops cached lists the server no longer reports. Entries already cached keep their
 * stored settings, so changes saved through either Update overload survive a later Get. Failures
 * are logged and reported as null or false rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Logging.Const;
using ElvaTo.Logging.Dependencies;
using ElvaTo.Logging.Interfaces;
using ElvaTo.Models;
using ElvaTo.Services;
using ElvaTo.WebServices.HistoricalData;
using ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.Dependencies
{
    public class LogConfigurationLoader : ILogConfigurationLoader
    {
        /// <summary>
        /// Holds one list per account; Get creates and prunes it, and the Update overloads replace
        /// it or its entries.
        /// </summary>
        private readonly ConcurrentDictionary<TaldaTec, List<LogRequestParameters>> _loglists = new ConcurrentDictionary<TaldaTec, List<LogRequestParameters>>();

        public async Task<List<LogRequestParameters>> Get(TaldaTec account)
        {
            try
            {
                // GetOrAdd returns the existing list when there is one, so earlier edits are kept;
                // for a new account it stores an empty list.
                var logLists = _loglists.GetOrAdd(account, x => new List<LogRequestParameters>());
                var webClient = new HistoricalDataWebClient(account.Authenticator, account.RegistryService);
                var result = await webClient.GetLogLists(account.LifeToken);

                // On a null or empty result the cached list is left as it is and null is returned.
                if (result == null || result.Count == 0)
                    return null;

                foreach (var res in result)
                {
                    // When the alarm-event list is present it is extended in place, so that list
                    // object ends up holding the bit-change and user-action codes too.
                    var availableEventCodes = res.AlarmEvents.EventCodes.EventCodes ?? new List<LogSupportedEventCode>();
                    availableEventCodes.AddRange(res.BitChanges.EventCodes.EventCodes ?? new List<LogSupportedEventCode>());
                    availableEventCodes.AddRange(res.UserActions.EventCodes.EventCodes ?? new List<LogSupportedEventCode>());
                    res.AllEventCodes = availableEventCodes;

                    // Lists are matched by name, so a list that is already cached is not rebuilt
                    // from the fresh min/max levels or filtering flag.
                    if (!logLists.Any(x => x.LogListName.Equals(res.Name)))
                    {
                        var logListParameters = new LogRequestParameters
                        {
                            LogListName = res.Name,
                            MinLevel = (int)res.Minlevel,
                            MaxLevel = (int)res.Maxlevel,
                            AllowChanges = res.Allowfiltering
                        }.InitEventCodes(res.AllEventCodes);

                        logLists.Add(logListParameters);
                    }
                }

                // ToList takes a snapshot first, because removing from logLists while the Where
                // query still enumerates it would throw.
                foreach (var list in logLists.Where(list => !result.Any(x => x.Name.Equals(list.LogListName))).ToList())
                {
                    logLists.Remove(list);
                }

                _loglists[account] = logLists;

                return logLists;
            }
            catch (Exception e)
            {
                // Only the message and inner exception are logged, and the caller gets the same
                // null as for an empty result.
                Messager.LogWarn("[LOGGING]", e.Message + " " + e.InnerException);
                return null;
            }
        }

        public bool Update(TaldaTec account, List<LogRequestParameters> parameters)
        {
            try
            {
                _loglists[account] = parameters;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when Get has never run for this account.
        /// </summary>
        public bool Update(TaldaTec account, LogRequestParameters parameters)
        {
            try
            {
                if (!_loglists.TryGetValue(account, out var loglists))
                    return false;

                // When no list has that name, removeItem is null, Remove does nothing and the
                // parameters are just appended.
                var removeItem = loglists.FirstOrDefault(x => x.LogListName.Equals(parameters.LogListName));
                loglists.Remove(removeItem);
                loglists.Add(parameters);

                _loglists[account] = loglists;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
