/*
 * Decides which messages drive the UI and which view they form. IsUIMessage classifies a single
 * message from the type held in its compiled extra. GetMessagesToDisplay walks a page context's
 * LastUIMessages and collects a run of messages that share one view type, returning that type
 * through an out parameter. File-type messages with File media are ignored by both.
 */
using System.Collections.Generic;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;

namespace Messaging.Shared.Helpers
{
    public static class MessagingUIHelper
    {
        /// <summary>
        /// Page and tile messages always count. Other types count if their name parses
        /// case-insensitively to a ViewTypes value other than None, or if the extra lists UI users.
        /// An empty type is never a UI message, even when users are present.
        /// </summary>
        public static bool IsUIMessage(Message m)
        {
            string msgType = Extras.GetType(m.CompiledExtra);
            bool hasUsers = Extras.HasUIUsers(m.CompiledExtra);

            if (string.IsNullOrEmpty(msgType))
            {
                return false;
            }

            switch (msgType)
            {
                case "page":
                    return true;
                case "addtiles":
                    return true;
                case "removetiles":
                    return true;
                // A "file" type on a message whose media is not File falls through to the default
                // case.
                case "file" when m.MediaType == MediaTypes.File:
                    return false;
                default:
                {
                    bool result = System.Enum.TryParse(msgType, true, out ViewTypes viewType);
                    return ((result ? viewType : ViewTypes.None) != ViewTypes.None) || hasUsers;
                }
            }
        }

        /// <summary>
        /// Consecutive page messages, or consecutive addtiles messages, form one result, and
        /// removetiles messages join whichever run is being built. A message with ExtraOverwrite
        /// ends the run after being included; a message of another kind ends it before. Each
        /// accepted message is inserted at the front, so the list is the reverse of the walk order.
        /// For example, addtiles A, then addtiles B with ExtraOverwrite, then page C gives [B, A]
        /// and Tiles.
        /// </summary>
        public static List<Message> GetMessagesToDisplay(MessagesPageContext manager, out ViewTypes viewType)
        {
            viewType = ViewTypes.None;
            List<Message> msgsToDisplay = new List<Message>();

            foreach (Message m in manager.LastUIMessages)
            {
                string msgType = Extras.GetType(m.CompiledExtra);
                switch (msgType)
                {
                    case "page":
                    {
                        if (viewType == ViewTypes.Page || msgsToDisplay.Count == 0)
                        {
                            viewType = ViewTypes.Page;
                            msgsToDisplay.Insert(0, m);
                            if (m.ExtraOverwrite)
                            {
                                return msgsToDisplay;
                            }
                        }
                        else
                        {
                            return msgsToDisplay;
                        }

                        break;
                    }
                    case "addtiles":
                    {
                        if (viewType == ViewTypes.Tiles || msgsToDisplay.Count == 0)
                        {
                            viewType = ViewTypes.Tiles;
                            msgsToDisplay.Insert(0, m);
                            if (m.ExtraOverwrite)
                            {
                                return msgsToDisplay;
                            }
                        }
                        else
                        {
                            return msgsToDisplay;
                        }

                        break;
                    }
                    // A blank removetiles seen before anything else was gathered yields an empty
                    // list with no view.
                    case "removetiles" when string.IsNullOrWhiteSpace(m.CompiledExtra.Value)
                                        && msgsToDisplay.Count == 0:
                        viewType = ViewTypes.None;
                        return msgsToDisplay;
                    case "removetiles":
                        msgsToDisplay.Insert(0, m);
                        break;
                    // continue skips file messages without ending the walk.
                    case "file" when m.MediaType == MediaTypes.File:
                        continue;
                    default:
                    {
                        // Any other type is shown alone and only if nothing was gathered yet; an
                        // unparsable type falls back to TextInput.
                        if (msgsToDisplay.Count == 0)
                        {
                            bool result = System.Enum.TryParse(msgType, true, out ViewTypes extraType);
                            viewType = result ? extraType : ViewTypes.TextInput;
                            msgsToDisplay.Add(m);
                        }
                        return msgsToDisplay;
                    }
                }
            }

            // Covers a walk that gathered nothing, for example one made only of file messages.
            if (msgsToDisplay.Count == 0)
            {
                viewType = ViewTypes.None;
            }

            return msgsToDisplay;
        }
    }
}
