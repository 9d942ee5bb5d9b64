/*
 * Header block model deserialized from JSON: emphasis, title and subtitle strings, an image
 * reference with its aspect under imga, and size and header-type enums. Keys missing from the
 * payload leave strings null and enums at their default values.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{

    public class HeaderComponent : Component
    {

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

        [JsonProperty("size")]
        public ComponentSizes Size { get; set; }

        [JsonProperty("type")]
        public HeaderTypes Type { get; set; }

    }
}
