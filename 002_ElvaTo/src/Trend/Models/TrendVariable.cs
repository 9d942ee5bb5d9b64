/*
 * Pairs a variable name and its account with the drawing settings for one trend curve. The name
 * and account are fixed at construction, while the display settings stay settable.
 */
using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.Models;

namespace ElvaTo.Trend.Models
{
    public class TrendVariable
    {
        public TrendVariable(string name, TaldaTec account)
        {
            VariableName = name;
            Account = account;
        }

        public string VariableName { get; private set; }

        public TaldaTec Account { get; private set; }


        public string Color { get; set; }
        public int Thickness { get; set; }

        public string Description { get; set; }

        public TrendCurveStyles Style { get; set; }
        public TrendCurveMarks Mark { get; set; }
        public TrendCurveTypes Type { get; set; }

        /// <summary>
        /// Each setting is read by key from the variable's Parameters, with the second argument as
        /// the fallback. The fallbacks are no colour, thickness 1, an empty description, Solid
        /// style, no mark and Step type.
        /// </summary>
        public static TrendVariable FromVarConf(VarConf variable, TaldaTec server)
        {
            return new TrendVariable(variable.Name, server)
            {
                Color = variable.Parameters.GetValue<string>("color", null),
                Thickness = variable.Parameters.GetValue<int>("thickness", 1),
                Description = variable.Parameters.GetValue<string>("description0", string.Empty),
                Style = variable.Parameters.GetValue("style", TrendCurveStyles.Solid),
                Mark = variable.Parameters.GetValue("mark", TrendCurveMarks.None),
                Type = variable.Parameters.GetValue("type", TrendCurveTypes.Step)
            };
        }
    }
}
