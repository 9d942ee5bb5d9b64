/*
 * Plain parameter holders. One is a message download request for one chat, with an optional
 * From/To range and a MaxCount that defaults to 100. The other is a push subscription pairing a
 * server id with a push token.
 */
using System;

namespace Messaging.Shared.Parameters
{
    public class DownloadMessagesParameters
    {
        public string ChatID { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public int MaxCount { get; set; }

        public DownloadMessagesParameters()
        {
            MaxCount = 100;
        }
    }

    public class SubscribeParameters
    {
        public SubscribeParameters(string serverId, string pushToken)
        {
            ServerId = serverId;
            PushToken = pushToken;
        }

        public string ServerId { get; set; }
        public string PushToken { get; set; }
    }
}
