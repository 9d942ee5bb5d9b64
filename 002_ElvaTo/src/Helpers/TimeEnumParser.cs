/*
 * Parses a TimeframeSelector member name and returns its integer value as a double; the TryParse
 * result is ignored, so unparsable text returns zero.
 */
using ElvaTo.Core.Const;
using System;

namespace ElvaTo.Helpers
{
    public static class TimeEnumParser
    {
        /// <summary>
        /// Converts TimeframeSelector enum selection to minutes
        /// </summary>
        public static double ConvertToMinutes(string selectedItem)
        {
            TimeframeSelector timeframeSelector;
            Enum.TryParse(selectedItem, out timeframeSelector);

            return (int)timeframeSelector;
        }
    }
}
