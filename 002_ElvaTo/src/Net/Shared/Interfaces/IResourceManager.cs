/*
 * Contract that returns a resource string for an id.
 */
namespace Net.Shared.Interfaces
{
    public interface IResourceManager
    {
        string Get(string resourceId);
    }
}
