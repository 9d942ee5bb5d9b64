/*
 * Builds request URL strings for version 2 messaging routes by appending a fixed path, and
 * sometimes an id or a query, to a base endpoint the caller supplies. The class keeps no state and
 * sends nothing, so its methods are independent.
 */
using System;

namespace ElvaTo.Messaging.WebClients
{

    public class MessagingRegistry
    {
        //Test Messageing
        public string PingMessaging(string endPoint)
        {
            // endPoint is used as given, so a trailing slash on it yields a doubled slash.
            return $"{endPoint}/Messaging/v2/Status";
        }

        //Send Message
        public string SendMessage(string endPoint)
        {
            return $"{endPoint}/Messaging/v2/Messages/Send";
        }

        //Upload Message
        public string UploadMessage(string endPoint)
        {
            return $"{endPoint}/Messaging/v2/Messages/Upload";
        }

        //Get Message Data
        public string GetMessageData(string messageId, string endPoint)
        {
            // messageId is inserted without URL encoding.
            return $"{endPoint}/Messaging/v2/Messages/Data?id={messageId}";
        }

        //Get Messages
        public string GetMessages(string parameters, string endPoint)
        {
            // parameters must be a finished query string without a leading question mark: "a=1"
            // with endPoint "E" gives "E/Messaging/v2/Messages?a=1".
            return $"{endPoint}/Messaging/v2/Messages?{parameters}";
        }

		public string GetMessagesLong(string parameters, string endPoint)
		{
            return $"{endPoint}/Messaging/v2/Messages/Long?{parameters}";
        }

        //Get Chats
        public string GetChats(string endPoint)
        {
            // sync takes the current UTC time as DateTime's default text for the current culture,
            // so calls in different seconds give different URLs.
            return $"{endPoint}/Messaging/v2/Chats?sync={DateTime.UtcNow}";
        }

        //Get Users
        public string GetUsers(string chatId, string endPoint)
        {
            return $"{endPoint}/Messaging/v2/Users?chatid={chatId}";
        }

        //Add Or Update Chat
        public string AddOrUpdateChat(string endPoint)
        {
            return $"{endPoint}/Messaging/v2/Chats";
        }

        //Quit Chat
        public string QuitChat(string chatid, string endPoint)
        {			
            // chatid is inserted without URL encoding, as in the other id routes.
            return $"{endPoint}/Messaging/v2/Chats/Quit?chatid={chatid}";
        }

        //Clear Chat
        public string ClearChat(string chatid, string endPoint)
        {
            return $"{endPoint}/Messaging/v2/Chats/Clear?chatid={chatid}";
        }

        //Subscribe
        public string Subscribe(string endPoint)
        {
            return $"{endPoint}/Messaging/v2/Subscriptions";
        }

        //Unsubscribe
        public string Unsubscribe(string subscriptionId, string endPoint)
        {
            return $"{endPoint}/Messaging/v2/Subscriptions/{subscriptionId}";
        }

        //Poll
        public string Poll(string subscriptionId, string endPoint)
        {
            // This builds the same URL as Unsubscribe for the same arguments.
            return $"{endPoint}/Messaging/v2/Subscriptions/{subscriptionId}";
        }
    }
}
