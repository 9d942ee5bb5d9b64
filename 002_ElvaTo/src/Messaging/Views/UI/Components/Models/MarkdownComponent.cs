/*
 * Markdown block model that holds raw text from the JSON text key.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class MarkdownComponent : Component
    {

        [JsonProperty("text")]
        public string Text { get; set; }

    }
}
