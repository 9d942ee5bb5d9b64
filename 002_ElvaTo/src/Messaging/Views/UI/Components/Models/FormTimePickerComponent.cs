using Xamarin.Forms;
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormTimePickerComponent : FormDateTimePickerComponent
    {

        /// <summary>
        /// The JSON key "maxtime" maps to StartTimeString and "mintime" maps to EndTimeString.
        /// </summary>
        [JsonProperty("maxtime")]
        public string StartTimeString { get; set; }

        [JsonProperty("mintime")]
        public string EndTimeString { get; set; }

    }
}
