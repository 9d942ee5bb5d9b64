/*
 * Text field length limits from the JSON keys min and max, defaulting to 0 and 255 when absent.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormTextEntryComponent : FormComponent
    {
        [JsonProperty("min")]
        public int? MinLength { get; set; } = 0;

        [JsonProperty("max")]
        public int? MaxLength { get; set; } = 255;
    }
}
