/*
 * Fetches the variable configuration from the real-time data web client and turns one section's
 * general and detailed property lists into a PropertiesCollection. One method reads the log
 * section; the other reads the section for a given variable type. Both fetch the whole
 * configuration on every call and wrap each property in VariablePropertyWithValue. Failures never
 * escape: they raise ConfigurationErrorOccured with the exception message and return an empty
 * collection, so a subscriber has to attach before calling to hear about errors.
 */
using ElvaTo.Core.Const;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.RealTimeData;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.VariableDetails.Dependencies
{
    public class VariableConfigurationLoader : IDisposable
    {
        private readonly IRealTimeDataWebClient _rtdWebClient;

        /// <summary>
        /// Raised with only the message text; when no handler is attached the error is dropped
        /// silently.
        /// </summary>
        public event Action<string> ConfigurationErrorOccured;

        public VariableConfigurationLoader(IRealTimeDataWebClient rtdWebClient)
        {
            _rtdWebClient = rtdWebClient;
        }

        public async Task<PropertiesCollection> GetLogProperties(CancellationToken token)
        {
            try
            {
                // The configuration is fetched again on each call; nothing is cached here.
                var properties = await _rtdWebClient.GetVariableConfiguration(token);
                // A missing section anywhere along the chain leaves General or Detailed null
                // rather than empty, and Select is lazy, so the wrappers are created only when a
                // list is enumerated, and again on each enumeration.
                return new PropertiesCollection
                {
                    General = properties?.Log?.Properties?.Property?.Select(x => new VariablePropertyWithValue(x)), ///General Log configuration
                    Detailed = properties?.Log?.Details?.Detail?.Select(x => new VariablePropertyWithValue(x)) ///Details Log configuration
                };
            }
            catch (Exception e)
            {
                // Cancellation of the token also lands here and is reported like any other error.
                ConfigurationErrorOccured?.Invoke(e.Message);
                return new PropertiesCollection();
            }

        }

        public async Task<PropertiesCollection> GetProperties(VariableTypes type, CancellationToken token)
        {
            try
            {
                var properties = await _rtdWebClient.GetVariableConfiguration(token);
                // The configuration is fetched before the type is checked, so even Any and Branch
                // make a request and can raise the error event.
                switch (type)
                {
                    //ignore configuration for unknown type
                    case VariableTypes.Any:
                        // An empty collection has both General and Detailed null, and All then
                        // yields nothing.
                        return new PropertiesCollection();
                    case VariableTypes.Bit:
                        return new PropertiesCollection
                        {
                            General = properties?.Bit?.Properties?.Property?.Select(x => new VariablePropertyWithValue(x)), ///General Bit configuration
                            Detailed = properties?.Bit?.Details?.Detail?.Select(x => new VariablePropertyWithValue(x)) ///Details Bit configuration
                        };
                    case VariableTypes.Alarm:
                        return new PropertiesCollection
                        {
                            General = properties?.Alarm?.Properties?.Property?.Select(x => new VariablePropertyWithValue(x)),///General Alarm configuration
                            Detailed = properties?.Alarm?.Details?.Detail?.Select(x => new VariablePropertyWithValue(x)) ///Details Alarm configuration
                        };
                    case VariableTypes.Register:
                        return new PropertiesCollection
                        {
                            General = properties?.Register?.Properties?.Property?.Select(x => new VariablePropertyWithValue(x)),///General Register configuration
                            Detailed = properties?.Register?.Details?.Detail?.Select(x => new VariablePropertyWithValue(x)) ///Details Register configuration
                        };
                    case VariableTypes.Text:
                        return new PropertiesCollection
                        {
                            General = properties?.Text?.Properties?.Property?.Select(x => new VariablePropertyWithValue(x)), ///General Text configuration
                            Detailed = properties?.Text?.Details?.Detail?.Select(x => new VariablePropertyWithValue(x)) ///Details Text configuration
                        };
                    case VariableTypes.Branch:// no branch configuration
                        return new PropertiesCollection();
                    default:
                        // Any type value not listed above also gets an empty collection.
                        return new PropertiesCollection();
                }
            }
            catch (Exception e)
            {
                ConfigurationErrorOccured?.Invoke(e.Message);
                return new PropertiesCollection();
            }

        }
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Holds two property sequences, either of which may be null and either of which may be a lazy
    /// query.
    /// </summary>
    public class PropertiesCollection
    {
        /// <summary>
        /// Example: General with 2 items and Detailed null yields those 2 items; Detailed is copied
        /// with ToList on each read of All, while General is enumerated as it is.
        /// </summary>
        public IEnumerable<VariablePropertyWithValue> All => (General ?? Enumerable.Empty<VariablePropertyWithValue>()).Concat(Detailed?.ToList() ?? Enumerable.Empty<VariablePropertyWithValue>());

        public IEnumerable<VariablePropertyWithValue> General { get; set; }

        public IEnumerable<VariablePropertyWithValue> Detailed { get; set; }
    }
}
