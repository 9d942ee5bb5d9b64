namespace ElvaTo.Helpers
{
    /// <summary>
    /// The quick time ranges; each value is the range's length in minutes.
    /// </summary>
    public enum TimeframeSelector
    {
        Minutes5 = 5,
        Minutes15 = 15,
        Minutes30 = 30,
        Hours1 = 60,
        Hours6 = 360,
        Hours24 = 1440,
        Days7 = 10080
    }
}
