/*
 * Models a block of buttons from a deserialized ButtonsDataSource, arranged by an ItemsLayouts
 * value. Initialize attaches the source to this component and initializes it, and variable
 * subscriptions and polled values pass straight through to it.
 */
using Newtonsoft.Json;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.RealTimeData.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class ButtonBlockComponent : Component
    {
        [JsonProperty("source")]
        public ButtonsDataSource Source { get; private set; }

        [JsonProperty("layout")]
        public ItemsLayouts Layout { get; set; }

        public override void Initialize()
        {
            if (Source == null)
                return;

            // PARENT
            Source.Parent = this;

            // INIT
            Source.Initialize();
        }




        /// <summary>
        /// Yields null, not the base class's empty sequence, when no "source" was deserialized.
        /// </summary>
        [JsonIgnore]
        public override IEnumerable<string> ConnectedVariables => Source?.ConnectedVariables;


        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            Source?.UpdateVariables(vars);
        }
    }
}
