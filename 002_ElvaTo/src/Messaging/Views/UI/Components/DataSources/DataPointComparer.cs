/*
 * Orders OxyPlot data points by X alone, so points with equal X compare as equal whatever their Y.
 */
namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    using System.Collections.Generic;
    using Net.Shared.Property;
    using OxyPlot;

    public class DataPointComparer : Singleton<DataPointComparer>, IComparer<DataPoint>
    {
        public int Compare(DataPoint x, DataPoint y)
        {
            return x.X.CompareTo(y.X);
        }
    }
}
