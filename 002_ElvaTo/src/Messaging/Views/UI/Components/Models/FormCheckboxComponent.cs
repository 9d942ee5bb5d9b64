/*
 * Checkbox form field with configurable "on" and "off" value strings.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormCheckBoxComponent : FormComponent
    {
        [JsonProperty("on")]
        public string ValueOn { get; set; }

        [JsonProperty("off")]
        public string ValueOff { get; set; }
    }
}
