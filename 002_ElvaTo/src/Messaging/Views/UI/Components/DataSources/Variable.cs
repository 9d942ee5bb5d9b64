/*
 * Holds the JSON binding of one configured variable: its name under "var" and its image under
 * "img".
 */
namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    using Newtonsoft.Json;

    public class Variable
    {
        [JsonProperty("var")]
        public string VariableName { get; set; }

        [JsonProperty("img")]
        public string Image { get; set; }
    }
}
