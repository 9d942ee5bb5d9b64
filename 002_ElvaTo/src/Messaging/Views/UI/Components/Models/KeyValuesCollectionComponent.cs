/*
 * Key-value component whose data lives in a KeyValueDataSource read from the JSON source key.
 * Initialize links that source back to this component. Variable names and polling updates are
 * forwarded straight to the source.
 */
using Newtonsoft.Json;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.WebServices.RealTimeData.Models;
using System.Collections.Generic;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class KeyValuesCollectionComponent : Component
    {

        [JsonProperty("source")]
        public KeyValueDataSource Source { get; private set; }

        public override void Initialize()
        {
            // With no source there is nothing to wire, and both forwarding members below then do
            // nothing instead of throwing.
            if (Source == null) return;
            Source.Parent = this;
            Source.Initialize();
        }

        public override IEnumerable<string> ConnectedVariables => Source?.ConnectedVariables;
        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars) => Source?.UpdateVariables(vars);

    }
}
