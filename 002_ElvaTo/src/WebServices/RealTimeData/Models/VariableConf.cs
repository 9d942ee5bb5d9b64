/*
 * Maps a JSON configuration document onto field-only classes for Newtonsoft.Json. A root
 * "variables" object holds one section per variable kind: bit, register, text, alarm and log. Each
 * section lists its "properties" and "details" as arrays of entries. No logic runs here, and a key
 * missing from the JSON leaves its field null.
 */
using Newtonsoft.Json;
using ElvaTo.Core.Const;

namespace ElvaTo.WebServices.RealTimeData.Models
{
    public class VariableConf
    {
        [JsonProperty("variables")]
        public VariablesConfiguration Variables;
    }

    public class VariablesConfiguration
    {
        [JsonProperty("bit")]
        public VariableConfiguration Bit;

        [JsonProperty("register")]
        public VariableConfiguration Register;

        [JsonProperty("text")]
        public VariableConfiguration Text;

        [JsonProperty("alarm")]
        public VariableConfiguration Alarm;

        [JsonProperty("log")]
        public VariableConfiguration Log;
    }

    public class VariableConfiguration
    {
        [JsonProperty("properties")]
        public VariablePropertiesConfiguration Properties;

        [JsonProperty("details")]
        public DetailsConfiguration Details;
    }

    public class VariablePropertiesConfiguration
    {
        [JsonProperty("property")]
        public VariablePropertyConfiguration[]  Property;
    }

    public class DetailsConfiguration
    {
        [JsonProperty("detail")]
        public VariablePropertyConfiguration[] Detail;
    }


    /// <summary>
    /// Pairs a content type string with a VariableProperty, and the same entry type fills both the
    /// property and the detail arrays.
    /// </summary>
    public class VariablePropertyConfiguration
    {
        [JsonProperty("contenttype")]
        public string ContentType;
        [JsonProperty("property")]
        public VariableProperty Property;
    }
}
