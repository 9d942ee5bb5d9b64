/*
 * Notification builder that also sends a message for an alias and server id.
 */
using ElvaTo.Interfaces;

namespace ElvaTo.Authentication.Interfaces
{
    public interface IAuthNotificationClient : INotificationBuilder
    {
        void SendNotification(string alias, string serverId, string message);
    }
}
