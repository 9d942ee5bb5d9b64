/*
 * Request body for a variable subscription, serialized by Newtonsoft.Json as the names of the
 * variables to watch plus a fixed list of properties to return for each.
 */
using Newtonsoft.Json;
using ElvaTo.Core.Const;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace ElvaTo.WebServices.RealTimeData.Models {
    /// <summary>
    /// Keeps every member through Xamarin linking, since the JSON serializer reaches them only by
    /// reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class VariableRequestParameters {
        [JsonIgnore]
        public string SubscriptionId;

        public VariableRequestParameters(List<string> variables) {
            VariableNames = variables;
        }

        [JsonProperty("variableNames")]
        public List<string> VariableNames { get; set; }

        /// <summary>
        /// Expression-bodied, so each read builds a fresh list of the same eleven properties, and
        /// changes made to a returned list are not kept.
        /// </summary>
        [JsonProperty("variableProperties")]
        public List<VariableProperty> VariableProperties => new List<VariableProperty>
        {
            VariableProperty.VariableName,
            VariableProperty.Description,
            VariableProperty.FormattedValue,
            VariableProperty.Anim1AssocLabel,
            VariableProperty.Anim0AssocLabel,
            VariableProperty.AssocLabel,
            VariableProperty.Maintenance,
            VariableProperty.Cmd0AssocLabel,
            VariableProperty.Cmd1AssocLabel,
            VariableProperty.Unit,
            VariableProperty.VariableType
        };

        /// <summary>
        /// Joins the names with commas; a null VariableNames gives an empty string instead of
        /// throwing.
        /// </summary>
        public override string ToString() {
            return string.Join(", ", VariableNames ?? Enumerable.Empty<string>());
        }
    }
}
