/*
 * Event members of the partial messaging provider interface: new messages, deleted messages, and a
 * chat-list update that carries no data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;

namespace Messaging.Shared.Interfaces
{
    public partial interface IMessagingProvider
    {
        event EventHandler<NewMessagesEventArgs> MessageReceived;
        event EventHandler<DeletedMessagesEventArgs> MessageDeleted;
        event EventHandler ChatsUpdated;
    }
}
