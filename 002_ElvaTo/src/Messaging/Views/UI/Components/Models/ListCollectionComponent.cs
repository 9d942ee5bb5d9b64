/*
 * List component backed by a ListDataSource from JSON. It also carries a search flag and an image
 * and text for the empty state.
 */
using Newtonsoft.Json;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.WebServices.RealTimeData.Models;
using System.Collections.Generic;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class ListCollectionComponent : Component
    {

        [JsonProperty("source")]
        public ListDataSource Source { get; private set; }

        [JsonProperty("search")]
        public bool AllowSearching { get; private set; }

        [JsonProperty("emptyimage")]
        public string EmptyImage { get; set; }

        [JsonProperty("emptytext")]
        public string EmptyText { get; set; }

        public override void Initialize()
        {
            if (Source == null) return;
            // Parent is assigned before Initialize runs, so the source already has its owner
            // during setup.
            Source.Parent = this;
            Source.Initialize();
        }

        /// <summary>
        /// With a null source, ConnectedVariables yields null and UpdateVariables does nothing.
        /// </summary>
        public override IEnumerable<string> ConnectedVariables => Source?.ConnectedVariables;
        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars) => Source?.UpdateVariables(vars);

    }
}
