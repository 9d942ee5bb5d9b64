namespace Net.Shared.Helpers
{
    /// <summary>
    /// A value that can be handed around and changed in place.
    /// </summary>
    public class MutableValue<T>
    {
        public T Value { get; set; }

        public MutableValue(T value)
        {
            Value = value;
        }
    }
}
