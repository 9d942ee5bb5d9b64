/*
 * Chooses the view for a chat's message area. TryUpdateView gets the messages and their view type
 * from MessagingUIHelper, and GetView either returns the current view when it still matches or
 * builds a new one. Page and tile views decide reuse through IsChanged; single-message views
 * compare the MessageID of the first message. ViewTypes.None yields null, which MessagesPage
 * treats as clearing the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaTo.Helpers;
using Xamarin.Forms;
using ElvaTo.Messaging.Views.UI;
using ElvaTo.Models;
using Net.Shared.Property;
using Messaging.Shared.ViewModels;
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;

namespace ElvaTo.Messaging.Pages
{
    public static class MessagingUIFactory
    {
        public static View TryUpdateView(View currentView, ImageCacheManager cacheManager, MessagesPageContext manager, TaldaTec server, Cached<Color> chatColor)
        {
            ViewTypes viewType;
            List<Message> messages = MessagingUIHelper.GetMessagesToDisplay(manager, out viewType);

            return GetView(currentView, messages, cacheManager, manager, server, chatColor, viewType);
        }

        public static View GetView(View currentView, List<Message> messages, ImageCacheManager cacheManager, MessagesPageContext manager, TaldaTec server, Cached<Color> chatColor, ViewTypes viewType)
        {
            switch (viewType)
            {
                case ViewTypes.Page:
                    // The existing page view is reused unless IsChanged reports a difference for
                    // this server and message list.
                    if (currentView is CustomPageMessageView customPageMessageView && !customPageMessageView.IsChanged(server, messages))
                        return currentView;
                    var customPageMessageView2 = new CustomPageMessageView(cacheManager, manager) { ChatColor = chatColor };
                    customPageMessageView2.Initialize(server, messages);

                    return customPageMessageView2;
                case ViewTypes.Tiles:
                    if (currentView is TilesMessageView tilesMessageView && !tilesMessageView.IsChanged(server, messages))
                        return currentView;
                    var tilesMessageView2 = new TilesMessageView(manager);
                    tilesMessageView2.Initialize(cacheManager, server, messages);

                    return tilesMessageView2;
                case ViewTypes.Url:
                case ViewTypes.File:
                case ViewTypes.Dial:
                case ViewTypes.Sms:
                case ViewTypes.Trend:
                case ViewTypes.Alarms:
                    // First throws InvalidOperationException on an empty list, so these types
                    // require at least one message.
                    var pageMessage = messages.First();
                    // A view showing the same MessageID is reused; any other message gets a new
                    // view.
                    if (currentView is PageMessageView pageView && pageView.Message.MessageID == pageMessage.MessageID)
                        return currentView;

                    return new PageMessageView(server, manager, pageMessage, viewType, chatColor);
                case ViewTypes.Buttons:
                case ViewTypes.TextInput:
                case ViewTypes.NumericInput:
                case ViewTypes.AudioInput:
                case ViewTypes.PhotoInput:
                case ViewTypes.VideoInput:
                case ViewTypes.SignatureInput:
                case ViewTypes.DateInput:
                case ViewTypes.TimeInput:
                case ViewTypes.DateTimeInput:
                case ViewTypes.Combo:
                    // All input-style types share TextMessageView, which receives viewType to pick
                    // the input it shows.
                    var textMessage = messages.First();
                    if (currentView is TextMessageView textView && textView.Message.MessageID == textMessage.MessageID)
                        return currentView;

                    return new TextMessageView(cacheManager, server, manager, textMessage, viewType) { ChatColor = chatColor };
                case ViewTypes.QRInput:
                    var qrMessage = messages.First();
                    if (currentView is QRMessageView qrView && qrView.Message.MessageID == qrMessage.MessageID)
                        return currentView;

                    return new QRMessageView(server, manager, qrMessage) { ChatColor = chatColor };
                case ViewTypes.Loading:
                    var loadingMessage = messages.First();
                    if (currentView is LoadingView loadingView && loadingView.Message.MessageID == loadingMessage.MessageID)
                        return currentView;

                    return new LoadingView(server, manager, loadingMessage);
                case ViewTypes.None:
                    // Null tells the caller to clear the content frame.
                    return null;
                default:
                    // Any view type not listed above throws, so adding a new ViewTypes member
                    // needs a case here.
                    throw new NotSupportedException(string.Format("Messaging UI view '{0}' is not supported", viewType));
            }
        }
    }
}
