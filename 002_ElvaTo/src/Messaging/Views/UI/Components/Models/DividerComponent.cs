/*
 * Models a divider with optional text, its alignment and its text style.
 */
using Newtonsoft.Json;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.RealTimeData.Models;
using Xamarin.Forms;


namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class DividerComponent : Component
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("align")]
        public TextAlign Align { get; set; }


        /// <summary>
        /// Title4 applies when the JSON omits "style", since deserialization then keeps the
        /// initializer's value.
        /// </summary>
        [JsonProperty("style")]
        public TextStyles Style { get; set; } = TextStyles.Title4;
    }
}
