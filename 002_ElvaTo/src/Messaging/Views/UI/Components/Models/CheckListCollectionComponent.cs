/*
 * Models a check list fed by a ListDataSource, with optional searching, a read-only flag, and an
 * image and text for the empty state. Initialize gives the source this component as its parent and
 * initializes it, and connected variables and polled updates are delegated to the source.
 */
using Newtonsoft.Json;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.WebServices.RealTimeData.Models;
using System.Collections.Generic;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    /// <summary>
    /// Check list component
    /// </summary>
    public class CheckListCollectionComponent : Component
    {
        [JsonProperty("source")]
        public ListDataSource Source { get; private set; }

        /// <summary>
        /// The setter is private, so only the "search" JSON value sets this.
        /// </summary>
        [JsonProperty("search")]
        public bool AllowSearching { get; private set; }
        
        [JsonProperty("readonly")]
        public bool Readonly { get; set; }


        [JsonProperty("emptyimage")]
        public string EmptyImage { get; set; }

        [JsonProperty("emptytext")]
        public string EmptyText { get; set; }

        public override void Initialize()
        {
            if (Source == null)
                return;

            // PARENT
            Source.Parent = this;

            // INIT
            Source.Initialize();
        }




        [JsonIgnore]
        public override IEnumerable<string> ConnectedVariables => Source?.ConnectedVariables;


        /// <summary>
        /// With no source, incoming values are dropped.
        /// </summary>
        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            Source?.UpdateVariables(vars);
        }
    }
}
