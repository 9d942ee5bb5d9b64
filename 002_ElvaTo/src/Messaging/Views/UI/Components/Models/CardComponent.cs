using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    /// <summary>
    /// A card with a header image, an image, a title and a subtitle.
    /// </summary>
    public class CardComponent : Component
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subtitle")]
        public string SubTitle { get; set; }

        [JsonProperty("img")]
        public string Image { get; set; }

        [JsonProperty("himg")]
        public string HeaderImage { get; set; }

        [JsonProperty("size")]
        public ComponentSizes Size { get; set; }
    }
}
