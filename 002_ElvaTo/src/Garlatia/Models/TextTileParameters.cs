/*
 * Exposes a tile's text, kept under the "tileValue" key, and its default image, kept under
 * "tileImage".
 */
using System.Collections.Generic;

using ElvaTo.Helpers;

namespace ElvaTo.Garlatia.Models
{
    public class TextTileParameters : TileParameters
    {
        public TextTileParameters(Dictionary<string, string> parameters) : base(parameters)
        {

        }

        public string Text
        {
            // Uses the two-argument GetValue, so no default is passed, unlike
            // SymbolTileParameters.
            get { return ValidationHelper.GetValue<string>(Parameters, "tileValue"); }
            set { Parameters["tileValue"] = value; }
        }

        public string DefaultImage
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage") ; }
            set { Parameters["tileImage"] = value; }
        }
    }
}
