/*
 * Models a cover header for a message: title, subtitle, a cover image or logo, and an optional
 * header image and colour that override the cover. It also carries image aspect, size and cover
 * type. It only holds deserialized data and adds no behaviour to Component.
 */
using Newtonsoft.Json;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using Xamarin.Forms;


namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class CoverComponent : Component
    {
        /// <summary>
        /// Cover title
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subtitle")]
        public string SubTitle { get; set; }




        // COVER IMAGE OR LOGO
        [JsonProperty("img")]
        public string Image { get; set; }

        // OVERRIDEN COVER
        [JsonProperty("himg")]
        public string HeaderImage { get; set; }

        [JsonProperty("hcol")]
        public string HeaderColor { get; set; }

        [JsonProperty("imga")]
        public ImageAspect Aspect { get; set; }


        [JsonProperty("size")]
        public ComponentSizes Size { get; set; }

        [JsonProperty("type")]
        public CoverTypes Type { get; set; }
    }
}
