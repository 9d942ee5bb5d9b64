/*
 * Two paging directions, next and previous.
 */
namespace Messaging.Shared.Models
{
    public enum Directions
    {
        Next,
        Prev
    }
}
