namespace Net.Shared.Helpers
{
    /// <summary>
    /// Event arguments carrying one typed value.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        public T Value { get; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
