/*
 * Date-time form field settings read from JSON. The min and max bounds and the display and value
 * formats arrive as raw strings. Past and future values are both allowed unless the payload sets
 * allow_past or allow_future to false.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormDateTimePickerComponent : FormComponent
    {

        [JsonProperty("min")]
        public string StartDateTimeInvariant { get; set; }

        [JsonProperty("max")]
        public string EndDateTimeInvariant { get; set; }

        [JsonProperty("format_display")]
        public string DisplayFormat { get; set; }


        [JsonProperty("format_value")]
        public string ValueFormat { get; set; }


        [JsonProperty("allow_future")]
        public bool AllowFutureValues { get; set; } = true;

        [JsonProperty("allow_past")]
        public bool AllowPastValues { get; set; } = true;

    }
}
