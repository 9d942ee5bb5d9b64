/*
 * Text block model with alignment and style; the style defaults to Title4 when the JSON omits it.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class TextComponent : Component
    {

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("align")]
        public TextAlign Align { get; set; }

        [JsonProperty("style")]
        public TextStyles Style { get; set; } = TextStyles.Title4;

    }
}
