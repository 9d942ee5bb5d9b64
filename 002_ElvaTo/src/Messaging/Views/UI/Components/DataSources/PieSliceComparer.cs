/*
 * Orders OxyPlot pie slices by Value alone; slices with equal values compare as equal whatever
 * their label.
 */
namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    using System.Collections.Generic;
    using Net.Shared.Property;
    using OxyPlot.Series;

    public class PieSliceComparer : Singleton<PieSliceComparer>, IComparer<PieSlice>
    {
        public int Compare(PieSlice x, PieSlice y)
        {
            return x.Value.CompareTo(y.Value);
        }
    }
}
