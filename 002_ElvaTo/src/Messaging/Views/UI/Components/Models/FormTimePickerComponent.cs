using Xamarin.Forms;
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormTimePickerComponent : FormDateTimePickerComponent
    {

        /// <summary>
        /// The JSON key "mintime" maps to StartTimeString and "maxtime" maps to EndTimeString.
        /// </summary>
        [JsonProperty("mintime")]
        public string StartTimeString { get; set; }

        [JsonProperty("maxtime")]
        public string EndTimeString { get; set; }

    }
}
