using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    /// <summary>
    /// A chart rendered by the server and shown as an image.
    /// </summary>
    public class ChartComponent : Component
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Image id of the chart.
        /// </summary>
        [JsonProperty("chart")]
        public string Chart { get; set; }

        [JsonProperty("size")]
        public ComponentSizes Size { get; set; }
    }
}
