namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    /// <summary>
    /// Local items come with the component; remote ones are read from server variables.
    /// </summary>
    public enum DataSourceType { Local, Remote }
    public enum VariableGrouping { None, ByYear, ByMonth, ByDay, ByDayOfWeek, ByHour, ByMinute, Custom }
    public enum VariableAggregating { None, First, Last, Count, Average, Sum, Max, Min }
}
