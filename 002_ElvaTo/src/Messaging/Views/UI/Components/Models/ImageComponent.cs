/*
 * Image block model from JSON: an image reference, an alternate colour string under altcol, an
 * aspect mode and a size.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class ImageComponent : Component
    {

        [JsonProperty("img")]
        public string Image { get; set; }

        [JsonProperty("altcol")]
        public string Color { get; set; }

        [JsonProperty("imga")]
        public ImageAspect Aspect { get; set; }

        [JsonProperty("size")]
        public ComponentSizes Size { get; set; }

    }
}
