using Messaging.Shared.Models;
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    /// <summary>
    /// ABSTRACT COMPONENT THAT REPRESNE A FORM ITEM
    /// </summary>
    public abstract class FormComponent: Component
    {
        /// <summary>
        /// Name under which the field's value is reported in the form.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }



        /// <summary>
        /// Some groups in forms can be grouped with a by this key
        /// </summary>
        [JsonProperty("section")]
        public string Section { get; set; }

        /// <summary>
        /// Display form label 
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Display form placeholder
        /// </summary>
        [JsonProperty("placeholder")]
        public string PlaceHolder { get; set; }


        /// <summary>
        /// It's possible to set up a default value for the fields.
        /// </summary>
        [JsonProperty("default")]
        public object DefaultValue { get; set; }




        /// <summary>
        /// When true the field is shown but not meant to be edited.
        /// </summary>
        [JsonProperty("readonly")]
        public bool Readonly { get; set; }
    }
}
