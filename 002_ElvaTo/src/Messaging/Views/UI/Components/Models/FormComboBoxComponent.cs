/*
 * Models a combo-box form field whose choices come from a KeyValueDataSource. Initialize makes
 * this component the source's parent and initializes it, and connected variables and polled
 * updates go to the source.
 */
using Newtonsoft.Json;
using ElvaTo.Helpers;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.RealTimeData.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormComboBoxComponent : FormComponent
    {
        [JsonProperty("source")]
        public KeyValueDataSource Source { get; private set; }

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
        /// Null rather than empty when no "source" was given.
        /// </summary>
        [JsonIgnore]
        public override IEnumerable<string> ConnectedVariables => Source?.ConnectedVariables;


        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            Source?.UpdateVariables(vars);
        }
    }
}
