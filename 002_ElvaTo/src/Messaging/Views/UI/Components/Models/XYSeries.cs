/*
 * Serves as the base for a chart series bound to one XYDataSource. The series name and source come
 * from JSON, and polled and historical values are passed on to that source.
 */
namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    using System.Collections.Generic;
    using ElvaTo.Messaging.Views.UI.Components.DataSources;
    using Newtonsoft.Json;
    using ElvaTo.WebServices.HistoricalData.Models.Trend;
    using ElvaTo.WebServices.RealTimeData.Models;

    public abstract class XYSeries
    {
        [JsonProperty("name")]
        public string SeriesName { get; set; }

        [JsonProperty("source")]
        public XYDataSource Source { get; set; }

        // ------------------------------------------------------------------------------------------------

        [JsonIgnore]
        public virtual IEnumerable<string> ConnectedVariables
        {
            get
            {
                // Polling of the variable is requested only when the source uses an interval;
                // otherwise the sequence is empty.
                if (this.Source.UseInterval)
                {
                    yield return this.Source?.VariableName;
                }
            }
        }

        // ------------------------------------------------------------------------------------------------

        public virtual void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            this.Source?.UpdateVariables(vars);
        }

        public virtual void UpdateHistoricalValues(List<TrendValue> e)
        {
            // Passes the history on with the flag set to true. When Source is null, this method
            // and UpdateVariables do nothing.
            this.Source?.UpdateHistoricalValues(e, true);
        }
    }
}
