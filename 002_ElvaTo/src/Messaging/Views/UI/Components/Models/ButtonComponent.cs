using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    /// <summary>
    /// A single button; its click sends the component's value through the inherited click command.
    /// </summary>
    public class ButtonComponent: Component
    {
        /// <summary>
        /// Button text
        /// </summary>
        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Optional image id
        /// </summary>
        [JsonProperty("img")]
        public string Image { get; set; }

        /// <summary>
        /// Image background color
        /// </summary>
        [JsonProperty("col")]
        public string Color { get; set; }

        /// <summary>
        /// Position of the image
        /// </summary>
        [JsonProperty("imgp")]
        public ImagePosition Position { get; set; }
    }
}
