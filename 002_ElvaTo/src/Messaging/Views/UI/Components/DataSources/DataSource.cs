/*
 * Serves as the base for component data sources. It carries the JSON source type, a weak link to
 * the owning component, and overridable hooks that name the polled variables a source needs and
 * take their values.
 */
namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    using System.Collections.Generic;
    using System.Linq;
    using ElvaTo.WebServices.RealTimeData.Models;
    using Newtonsoft.Json;
    using ElvaTo.Messaging.Views.UI.Components.Models;
    using System;

    public class DataSource
    {
        /// <summary>
        /// The reference is weak, so a data source does not keep its component alive, and Parent
        /// returns null once the component is collected.
        /// </summary>
        private WeakReference<Component> _parentRef;

        protected const string BadQualityValue = "?";

        [JsonIgnore]
        public Component Parent
        {
            get => this._parentRef.TryGetTarget(out Component component) ? component : null;
            set => this._parentRef = new WeakReference<Component>(value);
        }

        [JsonProperty("type")]
        public DataSourceType Type { get; set; }

        [JsonIgnore]
        public virtual IEnumerable<string> ConnectedVariables => Enumerable.Empty<string>();

        // ------------------------------------------------------------------------------------------------

        public virtual void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
        }
    }
}
