/*
 * Tile-grid component backed by a ListDataSource from JSON. It carries a search flag, an
 * empty-state image and text, and a column count.
 */
using Newtonsoft.Json;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.WebServices.RealTimeData.Models;
using System.Collections.Generic;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class TilesCollectionComponent : Component
    {

        [JsonProperty("source")]
        public ListDataSource Source { get; private set; }

        [JsonProperty("search")]
        public bool AllowSearching { get; private set; }

        [JsonProperty("emptyimage")]
        public string EmptyImage { get; set; }

        [JsonProperty("emptytext")]
        public string EmptyText { get; set; }

        /// <summary>
        /// Has no default, so a payload without cols leaves the count at 0.
        /// </summary>
        [JsonProperty("cols")]
        public int ColumnsCount { get; private set; }

        public override void Initialize()
        {
            if (Source == null) return;
            // Parent is set before Initialize, so the source knows its owner while it sets itself
            // up.
            Source.Parent = this;
            Source.Initialize();
        }

        /// <summary>
        /// With a null source, ConnectedVariables is null and polling updates are dropped.
        /// </summary>
        public override IEnumerable<string> ConnectedVariables => Source?.ConnectedVariables;
        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars) => Source?.UpdateVariables(vars);

    }
}
