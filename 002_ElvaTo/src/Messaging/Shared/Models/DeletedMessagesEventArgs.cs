/*
 * Event data listing deleted messages: the constructor copies the given sequence into its own
 * list, and a null sequence throws.
 */
using System;
using System.Collections.Generic;

namespace Messaging.Shared.Models
{
    /// <summary>
    /// Messages removed from storage.
    /// </summary>
    public class DeletedMessagesEventArgs : EventArgs
    {
        public List<Message> Messages { get; }

        public DeletedMessagesEventArgs(IEnumerable<Message> messages)
        {
            Messages = new List<Message>(messages);
        }
    }
}
