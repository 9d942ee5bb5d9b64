/*
 * Handler that receives a property's old and new values.
 */
namespace Net.Shared.Property
{
    public delegate void PropertyChangingEventHandler<T>(T oldValue, T newValue);
}
