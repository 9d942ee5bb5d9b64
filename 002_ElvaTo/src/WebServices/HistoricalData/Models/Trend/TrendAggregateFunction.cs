namespace ElvaTo.Core.Const
{
    /// <summary>
    /// How the server aggregates trend samples: Raw returns every sample, WindowPixelSize one per
    /// window of AggregateParam1 pixels.
    /// </summary>
    public enum TrendAggregateFunction
    {
        Raw,
        WindowPixelSize
    }
}
