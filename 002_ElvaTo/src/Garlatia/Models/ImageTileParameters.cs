/*
 * Exposes the tileImage entry of the inherited Parameters dictionary as Image. The getter reads it
 * through ValidationHelper.GetValue with a null default and the setter writes it directly;
 * BitImageTileParameters.ImageOn uses the same key.
 */
using ElvaTo.Helpers;
using System.Collections.Generic;

namespace ElvaTo.Garlatia.Models
{
    public class ImageTileParameters : TileParameters
    {
        public ImageTileParameters(Dictionary<string, string> parameters) : base(parameters)
        {

        }

        public string Image
        {
            get
            {
                return ValidationHelper.GetValue(Parameters, "tileImage", null as string);
            }
            set
            {
                Parameters["tileImage"] = value;
            }
        }
    }
}
