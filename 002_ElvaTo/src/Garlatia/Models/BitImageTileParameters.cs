/*
 * Wraps the Parameters dictionary inherited from TileParameters with four string properties for an
 * on/off image tile. Each getter reads its key through ValidationHelper.GetValue with a null
 * default, and each setter writes the key straight into the dictionary, so reads and writes go to
 * the same store.
 */
using ElvaTo.Helpers;
using System.Collections.Generic;

namespace ElvaTo.Garlatia.Models
{
    public class BitImageTileParameters : TileParameters
    {
        public BitImageTileParameters(Dictionary<string, string> parameters) : base(parameters)
        {

        }

        public string Variable
        {
            get
            {
                return ValidationHelper.GetValue(Parameters, "tileVariable", null as string);
            }
            set
            {
                // Assigning null stores a null value under the key; the entry is not removed.
                Parameters["tileVariable"] = value;
            }
        }

        /// <summary>
        /// ImageOn uses the key tileImage, the same key that ImageTileParameters.Image reads.
        /// </summary>
        public string ImageOn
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

        public string ImageOff
        {
            get
            {
                return ValidationHelper.GetValue(Parameters, "tileImageOff", null as string);
            }
            set
            {
                Parameters["tileImageOff"] = value;
            }
        }

        public string ImageNs
        {
            get
            {
                return ValidationHelper.GetValue(Parameters, "tileImageNS", null as string);
            }
            set
            {
                Parameters["tileImageNS"] = value;
            }
        }
    }
}
