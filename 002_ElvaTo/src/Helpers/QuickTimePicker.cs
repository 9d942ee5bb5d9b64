/*
 * Provides a fixed list of localized time range labels and converts a chosen label into a start
 * and end time that ends now. The label's position in Times selects the span, so the list order
 * and the switch cases must stay in step.
 */
using System;
using System.Collections.Generic;

namespace ElvaTo.Helpers
{
    public static class QuickTimePicker
    {
        /// <summary>
        /// Builds a new list from the current AppResources strings on every read, so the labels
        /// follow the active culture; index 7 is the custom entry.
        /// </summary>
        public static List<string> Times
        {
            get
            {
                return new List<string>()
                {
                    Resources.AppResources.EnumTimeFilterMinutes5,
                    Resources.AppResources.EnumTimeFilterMinutes15,
                    Resources.AppResources.EnumTimeFilterMinutes30,
                    Resources.AppResources.EnumTimeFilterHours1,
                    Resources.AppResources.EnumTimeFilterHours6,
                    Resources.AppResources.EnumTimeFilterHours24,
                    Resources.AppResources.EnumTimeFilterDays7,
                    Resources.AppResources.EnumTimeFilterCustom 
                };
            }
        }
        /// <summary>
        /// Overload for nullable callers; both outputs always get values from the non-nullable
        /// version.
        /// </summary>
        public static void CalculateStartAndEnd(string selection, out DateTime? start, out DateTime? end, out bool runningEnd)
        {
            CalculateStartAndEnd(selection, out DateTime tempStart, out DateTime tempEnd, out runningEnd);
            start = tempStart;
            end = tempEnd;
        }

        public static void CalculateStartAndEnd(string selection, out DateTime start, out DateTime end, out bool runningEnd)
        {
            // End is the current local time in every case.
            end = DateTime.Now;

            // Matching is on the exact label text. For example, the 6-hour label is index 4, so
            // start = now minus 6 hours. Unknown text (index -1) and the custom label fall to
            // default.
            switch (Times.IndexOf(selection))
            {
                case 0:
                    start = end.AddMinutes(-5);
                    runningEnd = true;
                    break;
                case 1:
                    start = end.AddMinutes(-15);
                    runningEnd = true;
                    break;
                case 2:
                    start = end.AddMinutes(-30);
                    runningEnd = true;
                    break;
                case 3:
                    start = end.AddHours(-1);
                    runningEnd = true;
                    break;
                case 4:
                    start = end.AddHours(-6);
                    runningEnd = true;
                    break;
                case 5:
                    start = end.AddHours(-24);
                    runningEnd = true;
                    break;
                case 6:
                    start = end.AddDays(-7);
                    runningEnd = true;
                    break;
                default:
                    // The default span equals the 15-minute entry, and runningEnd is true in every
                    // branch.
                    start = end.AddMinutes(-15);
                    runningEnd = true;
                    break;
            }
        }
    }
}
