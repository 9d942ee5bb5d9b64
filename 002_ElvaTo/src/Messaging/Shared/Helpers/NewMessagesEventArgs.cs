/*
 * Carries a batch of new messages together with the server, chat id and chat they belong to;
 * MessagingProviderBase forwards it from storage after zone filtering. The constructor copies the
 * messages into a new list, and ServerUser is the only property settable after construction.
 */
using System;
using System.Collections.Generic;
using Messaging.Shared.Models;

namespace Messaging.Shared.Helpers
{
    public class NewMessagesEventArgs : EventArgs
    {
        public string ServerId { get; private set; }
        public string ServerUser { get; set; }
        public string ChatId { get; private set; }
        public Chat Chat { get; private set; }
        public List<Message> Messages { get; private set; }

        public NewMessagesEventArgs(
            string serverId,
            string chatId,
            Chat chat,
            IEnumerable<Message> messages)
        {
            ServerId = serverId;
            ChatId = chatId;
            Chat = chat;
            Messages = new List<Message>(messages);
        }
    }
}
