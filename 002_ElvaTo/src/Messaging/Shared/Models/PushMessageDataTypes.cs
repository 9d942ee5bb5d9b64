/*
 * String tags for push payload data: a new message or chat updates.
 */
namespace Messaging.Shared.Models
{
    public static class PushMessageDataTypes
    {
        public const string NewMessage = "message";
        public const string ChatUpdates = "chat";
    }
}
