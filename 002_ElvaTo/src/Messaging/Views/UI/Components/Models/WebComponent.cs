/*
 * Web view model holding a URL, an alternate colour string and a list of request headers. Each
 * header is a key-value pair deserialized into the nested WebComponentHeader class.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class WebComponent : Component
    {

        /// <summary>
        /// Stays null when the JSON has no headers key.
        /// </summary>
        [JsonProperty("headers")]
        public List<WebComponentHeader> Headers { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("altcol")]
        public string Color { get; set; }

        public class WebComponentHeader
        {
            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }

    }
}
