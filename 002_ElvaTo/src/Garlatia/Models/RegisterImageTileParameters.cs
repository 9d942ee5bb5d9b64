/*
 * Gives typed access to a tile's string parameter dictionary for a tile with a variable, a default
 * image, an image namespace and eight numbered slots. Slot N maps to the keys tileImageN,
 * tileImageOnRegNEnabled and tileImageOnRegNValue. Each getter parses from the dictionary on every
 * read, and each setter writes a string straight back into it, so the object holds no state of its
 * own. The ValueString properties give raw string access to the same entries the double Value
 * properties parse.
 */
using System;
using System.Collections.Generic;

using ElvaTo.Helpers;

namespace ElvaTo.Garlatia.Models
{
    /// <summary>
    /// Every property reads and writes the dictionary held by TileParameters, so changes are seen
    /// by anyone else holding that dictionary.
    /// </summary>
    public class RegisterImageTileParameters : TileParameters
    {
        /// <summary>
        /// A null dictionary is replaced with an empty one by the base constructor, so every getter
        /// here falls back to its default.
        /// </summary>
        public RegisterImageTileParameters(Dictionary<string, string> parameters) : base(parameters)
        {
        }

        /// <summary>
        /// Read from "tileVariable", with null passed as the default when the key is missing.
        /// </summary>
        public string Variable
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileVariable", null); }
            set { Parameters["tileVariable"] = value; }
        }

        /// <summary>
        /// Uses the same "tileImage" key as TextTileParameters.DefaultImage.
        /// </summary>
        public string DefaultImage
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage", null); }
            set { Parameters["tileImage"] = value; }
        }

        /// <summary>
        /// Stored under "tileImageNS"; null is passed as the default.
        /// </summary>
        public string ImageNs
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageNS", null); }
            set { Parameters["tileImageNS"] = value; }
        }

        /// <summary>
        /// Image1 to Image8 follow one pattern: slot N is read from "tileImageN" with null as the
        /// default.
        /// </summary>
        public string Image1
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage1", null); }
            set { Parameters["tileImage1"] = value; }
        }

        public string Image2
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage2", null); }
            set { Parameters["tileImage2"] = value; }
        }

        public string Image3
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage3", null); }
            set { Parameters["tileImage3"] = value; }
        }

        public string Image4
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage4", null); }
            set { Parameters["tileImage4"] = value; }
        }

        /// <summary>
        /// Slot 5 follows the same key pattern as the other image slots.
        /// </summary>
        public string Image5
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage5", null); }
            set { Parameters["tileImage5"] = value; }
        }

        public string Image6
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage6", null); }
            set { Parameters["tileImage6"] = value; }
        }

        public string Image7
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage7", null); }
            set { Parameters["tileImage7"] = value; }
        }

        public string Image8
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImage8", null); }
            set { Parameters["tileImage8"] = value; }
        }

        /// <summary>
        /// Flags are written as "1" or "0". The getter is true only when the parsed integer equals
        /// 1, so a stored "2" reads as false, and a missing key reads as false through the default
        /// of 0.
        /// </summary>
        public bool ImageOnReg1Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg1Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg1Enabled"] = value ? "1" : "0"; }
        }

        public bool ImageOnReg2Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg2Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg2Enabled"] = value ? "1" : "0"; }
        }

        public bool ImageOnReg3Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg3Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg3Enabled"] = value ? "1" : "0"; }
        }

        public bool ImageOnReg4Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg4Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg4Enabled"] = value ? "1" : "0"; }
        }

        /// <summary>
        /// Slot 5 flag, stored under "tileImageOnReg5Enabled" with the same 1/0 rule.
        /// </summary>
        public bool ImageOnReg5Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg5Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg5Enabled"] = value ? "1" : "0"; }
        }

        public bool ImageOnReg6Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg6Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg6Enabled"] = value ? "1" : "0"; }
        }

        public bool ImageOnReg7Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg7Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg7Enabled"] = value ? "1" : "0"; }
        }

        public bool ImageOnReg8Enabled
        {
            get { return ValidationHelper.GetValue<int>(Parameters, "tileImageOnReg8Enabled", 0) == 1; }
            set { Parameters["tileImageOnReg8Enabled"] = value ? "1" : "0"; }
        }

        /// <summary>
        /// A missing value reads as NaN through the passed default. Any comparison with NaN is
        /// false, so NaN can be told apart from a real 0. The setter uses double.ToString(), which
        /// formats with the current culture; 1.5 becomes "1,5" under a comma-decimal culture.
        /// </summary>
        public double ImageOnReg1Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg1Value", Double.NaN); }
            set { Parameters["tileImageOnReg1Value"] = value.ToString(); }
        }

        /// <summary>
        /// Same key pattern, "tileImageOnReg2Value", and the same NaN default.
        /// </summary>
        public double ImageOnReg2Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg2Value", Double.NaN); }
            set { Parameters["tileImageOnReg2Value"] = value.ToString(); }
        }

        public double ImageOnReg3Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg3Value", Double.NaN); }
            set { Parameters["tileImageOnReg3Value"] = value.ToString(); }
        }

        public double ImageOnReg4Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg4Value", Double.NaN); }
            set { Parameters["tileImageOnReg4Value"] = value.ToString(); }
        }

        public double ImageOnReg5Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg5Value", Double.NaN); }
            set { Parameters["tileImageOnReg5Value"] = value.ToString(); }
        }

        public double ImageOnReg6Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg6Value", Double.NaN); }
            set { Parameters["tileImageOnReg6Value"] = value.ToString(); }
        }

        public double ImageOnReg7Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg7Value", Double.NaN); }
            set { Parameters["tileImageOnReg7Value"] = value.ToString(); }
        }

        /// <summary>
        /// Last numeric slot; its key is shared with ImageOnReg8ValueString.
        /// </summary>
        public double ImageOnReg8Value
        {
            get { return ValidationHelper.GetValue<double>(Parameters, "tileImageOnReg8Value", Double.NaN); }
            set { Parameters["tileImageOnReg8Value"] = value.ToString(); }
        }

        /// <summary>
        /// Shares "tileImageOnReg1Value" with ImageOnReg1Value. Setting "abc" here changes what the
        /// double getter later has to parse.
        /// </summary>
        public string ImageOnReg1ValueString
        {
            // Calls the two-argument GetValue, with no explicit default.
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg1Value"); }
            set { Parameters["tileImageOnReg1Value"] = value; }
        }

        public string ImageOnReg2ValueString
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg2Value"); }
            set { Parameters["tileImageOnReg2Value"] = value; }
        }

        public string ImageOnReg3ValueString
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg3Value"); }
            set { Parameters["tileImageOnReg3Value"] = value; }
        }

        public string ImageOnReg4ValueString
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg4Value"); }
            set { Parameters["tileImageOnReg4Value"] = value; }
        }

        /// <summary>
        /// Slot 5 string view of "tileImageOnReg5Value".
        /// </summary>
        public string ImageOnReg5ValueString
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg5Value"); }
            set { Parameters["tileImageOnReg5Value"] = value; }
        }

        public string ImageOnReg6ValueString
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg6Value"); }
            set { Parameters["tileImageOnReg6Value"] = value; }
        }

        public string ImageOnReg7ValueString
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg7Value"); }
            set { Parameters["tileImageOnReg7Value"] = value; }
        }

        /// <summary>
        /// Writes the raw string unchanged, so no culture formatting is applied, unlike the double
        /// setter.
        /// </summary>
        public string ImageOnReg8ValueString
        {
            get { return ValidationHelper.GetValue<string>(Parameters, "tileImageOnReg8Value"); }
            set { Parameters["tileImageOnReg8Value"] = value; }
        }
    }
}
