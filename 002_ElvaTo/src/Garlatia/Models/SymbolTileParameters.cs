/*
 * Exposes a tile's symbol and branch as strings stored under "tileSymbol" and "tileBranch" in the
 * shared parameter dictionary.
 */
using System.Collections.Generic;

using ElvaTo.Helpers;

namespace ElvaTo.Garlatia.Models
{
    public class SymbolTileParameters : TileParameters
    {
        public SymbolTileParameters(Dictionary<string, string> parameters ) : base(parameters)
        {
        }

        public string Symbol
        {
            // An empty string, not null, is passed as the default, so callers get "" for a missing
            // key.
            get { return ValidationHelper.GetValue<string>(Parameters, "tileSymbol", string.Empty); }
            set { Parameters["tileSymbol"] = value; }
        }
        public string Branch
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileBranch", string.Empty); }
            set { Parameters["tileBranch"] = value; }
        }
    }
}
