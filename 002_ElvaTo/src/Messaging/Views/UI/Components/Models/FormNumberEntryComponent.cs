/*
 * Number field settings read from JSON: a digit count, optional lower and upper bounds, and flags
 * for whether each bound applies.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormNumberEntryComponent : FormComponent
    {

        [JsonProperty("digits")]
        public int Digits { get; set; }

        [JsonProperty("useMin")]
        public bool UseMin { get; set; }

        [JsonProperty("useMax")]
        public bool UseMax { get; set; }

        /// <summary>
        /// Bounds default to the decimal extremes, so a missing key leaves that side open; an
        /// explicit JSON null replaces the default with null.
        /// </summary>
        [JsonProperty("min")]
        public decimal? Min { get; set; } = decimal.MinValue;

        [JsonProperty("max")]
        public decimal? Max { get; set; } = decimal.MaxValue;


    }
}
