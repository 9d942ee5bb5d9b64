/*
 * Models a message row with a title, subtitle, image, image aspect and emphasis, whose buttons
 * come from a deserialized ButtonsDataSource. Initialize makes this component the source's parent
 * and initializes it. Variable names and polled values are handed straight to that source. Without
 * a "source", ConnectedVariables is null rather than the base class's empty sequence, and
 * UpdateVariables does nothing.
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
    public class ActionRowComponent : Component
    {
        [JsonProperty("source")]
        public ButtonsDataSource Source { get; private set; }

        [JsonProperty("emphasis")]
        public string Emphasis { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subtitle")]
        public string SubTitle { get; set; }


        [JsonProperty("img")]
        public string Image { get; set; }

        [JsonProperty("imga")]
        public ImageAspect Aspect { get; set; }





        public override void Initialize()
        {
            // A row without a "source" needs no setup, and the members below tolerate the null.
            if (Source == null)
                return;

            // PARENT
            Source.Parent = this;

            // INIT
            Source.Initialize();
        }




        [JsonIgnore]
        public override IEnumerable<string> ConnectedVariables => Source?.ConnectedVariables;


        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            Source?.UpdateVariables(vars);
        }
    }
}
