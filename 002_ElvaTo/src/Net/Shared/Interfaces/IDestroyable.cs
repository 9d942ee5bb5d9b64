/*
 * Contract for objects that expose a single Destroy call.
 */
namespace Net.Shared.Interfaces
{
    public interface IDestroyable
    {
        void Destroy();
    }
}
