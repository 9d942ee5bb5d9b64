/*
 * Base for tile settings backed by a mutable string-to-string dictionary. Getters parse on every
 * read and fall back when a key is missing or bad; setters store strings. Width and height fall
 * back to 2 and title display to 0. Colours go through ValidationHelper.Convert with White, Black
 * or the primary background as fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Xamarin.Forms;

using ElvaTo.Helpers;

namespace ElvaTo.Garlatia.Models
{
    public class TileParameters
    {
        public Dictionary<String, String> Parameters { get; set; }
        public TileParameters(Dictionary<string, string> parameters)
        {
            // The reference is stored, not copied, so the caller's dictionary receives every
            // write; null becomes a new empty dictionary so that setters never hit a null.
            Parameters = parameters ?? new Dictionary<string, string>();
        }

        public int TileDisplayTitle
        {
            get
            {
                try
                {
                    // Any exception while reading yields 0, the same as a missing key.
                    return ValidationHelper.GetValue<int>(Parameters, "displayTitle", 0);
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                Parameters["displayTitle"] = value.ToString();
            }
        }

        public int TileWidth
        {
            get
            {
                try
                {
                    int width = ValidationHelper.GetValue<int>(Parameters, "tileWidth", 2);
                    // A stored "0" or "-3" becomes 2; a parse failure caught below also gives 2,
                    // so the width is always at least 1.
                    if (width <= 0)
                    {
                        width = 2;
                    }
                    return width;
                }
                catch
                {
                    return 2;
                }
            }
            set
            {
                Parameters["tileWidth"] = value.ToString();
            }
        }

        public int TileHeight
        {
            get
            {
                try
                {
                    // Same rule as TileWidth: a missing, non-positive or unreadable height becomes
                    // 2.
                    int height = ValidationHelper.GetValue<int>(Parameters, "tileHeight", 2);
                    if (height <= 0)
                    {
                        height = 2;
                    }
                    return height;
                }
                catch
                {
                    return 2;
                }
            }
            set
            {
                Parameters["tileHeight"] = value.ToString();
            }
        }

        public Color Background
        {
            get
            {
                // White is passed as the fallback colour for a missing or unconvertible value.
                return ValidationHelper.Convert<Color>(ValidationHelper.GetValue<string>(Parameters, "tileBackground"), true, Color.White);
            }
            set
            {
                Parameters["tileBackground"] = value.ToString();
            }
        }
        public Color Background2
        {
            get
            {
                // Falls back to the resolved Background, which may itself be the White fallback.
                return ValidationHelper.Convert<Color>(ValidationHelper.GetValue<string>(Parameters, "tileBackground2"), true, this.Background);
            }
            set
            {
                Parameters["tileBackground2"] = value.ToString();
            }
        }
        public Color Foreground
        {
            get
            {
                // Black is passed as the fallback text colour.
                return ValidationHelper.Convert<Color>(ValidationHelper.GetValue<string>(Parameters, "tileForeground"), true, Color.Black);
            }
            set
            {
                Parameters["tileForeground"] = value.ToString();
            }
        }
    }
}
