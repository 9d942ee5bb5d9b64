/*
 * Handles the messages list view's interactions: loading more messages through a filter search and
 * then scrolling to an anchor message, reacting to taps on list items, and answering capability
 * queries. The handlers share the view's Manager and the messagesList control. The
 * InvertedMessages setting flips which end of the list counts as first or last in each handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;

using Net.Shared.Helpers;

using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Messaging.Pages
{
    public partial class MessagesListView : ContentView, IDisappearable
    {
        /// <summary>
        /// Awaits the search, builds the list on the first run, then picks an anchor to scroll to.
        /// For example, with InvertedMessages off, BeginDate null and EndDate set, the second
        /// branch picks the last displayed message.
        /// </summary>
        async Task LoadMoreMessagesIfNeeded (MessageFilter filter) {
            await Manager.SearchMessages (filter);
            if (FirstRun) {
                this.InitMessageList ();
            }
            var msg = new Message ();
            if (filter.BeginDate != null && filter.EndDate != null) {
                if (AppConfiguration.Config.InvertedMessages) {
                    msg = Manager?.DisplayedMessages?.LastOrDefault ();
                } else {
                    msg = Manager?.DisplayedMessages?.FirstOrDefault ();
                }
            } else if ((!AppConfiguration.Config.InvertedMessages && filter.BeginDate == null) || (AppConfiguration.Config.InvertedMessages && filter.EndDate == null)) {
                msg = Manager?.DisplayedMessages?.LastOrDefault ();
            } else if ((!AppConfiguration.Config.InvertedMessages && filter.EndDate == null) || (AppConfiguration.Config.InvertedMessages && filter.BeginDate == null)) {
                msg = Manager?.DisplayedMessages?.FirstOrDefault ();
            }
            // Scrolls only to an item still in ItemsSource, without animation, and skips scrolling
            // when the displayed list is empty.
            if ((msg != null) && (messagesList.ItemsSource.OfType<Message> ().Contains (msg))) {
                messagesList.ScrollTo (msg, ScrollToPosition.MakeVisible, false);
            }
        }

        /// <summary>
        /// Picks the earliest message in display order (the last item when inverted) and hands it
        /// to GoToPrevMessages, and does nothing on an empty list.
        /// </summary>
        async void GoToFirstMessages () {
            Message firstMessage;
            if (AppConfiguration.Config.InvertedMessages) {
                firstMessage = messagesList?.ItemsSource?.OfType<Message> ().LastOrDefault ();
            } else {
                firstMessage = messagesList?.ItemsSource?.OfType<Message> ().FirstOrDefault ();
            }
            if (firstMessage != null) {
                await GoToPrevMessages (firstMessage);
            }
        }

        async void Handle_ItemTapped (object sender, ItemTappedEventArgs e) {
            var message = e.Item as Message;
            // Load buttons and "no more" texts are Message subclasses shown as rows, so taps on
            // them are ignored here.
            if (message != null && Manager != null && !(message is LoadNextMessagesButton || message is LoadPrevMessagesButton || message is NoMoreFilterLoadingTextPrev || message is NoMoreFilterLoadingTextNext)) {
                // A tap on a message whose download was requested cancels that download instead of
                // opening it.
                if (message.DownloadRequested) {
                    await Manager.CancelDownloading (message);
                } else if (message.IsSent == false && !String.IsNullOrEmpty (message.Error) && !message.IsOutgoing) {
                    // The retry, delete or cancel sheet appears only for an unsent, non-outgoing
                    // message with an error, and only while nothing is being sent.
                    if (Manager.IsSending.Value == false) {
                        string action =  await Messager.ActionSheet(AppResources.TitleMessageNotSent, AppResources.ButtonCancel, AppResources.ButtonDelete, AppResources.ButtonTryAgain);
                        // Manager is checked again after awaiting the action sheet.
                        if ((Manager != null) && action != AppResources.ButtonCancel) {
                            if (action == AppResources.ButtonTryAgain) {
                                await Manager.Send (message);
                            } else if (action == AppResources.ButtonDelete) {
                                await Manager.DeleteMessage (message);
                            }
                        }
                    }
                } else if (message.MediaType != MediaTypes.Unknown && Manager != null && await Manager.EnqueueDownload (message) == false) {
                    try {
                        // The old error is cleared first, so it only reappears if opening fails
                        // again in the catch below.
                        message.Error = null;
                        switch (message.MediaType) {
                            case MediaTypes.Audio:
                                Manager?.TogglePlayAudio (message);
                                break;
                            case MediaTypes.Photo:
                                await Navigation.PushAsync (new PhotoPage (message.DataFile));
                                break;
                            case MediaTypes.Text:
                                break;
                            default:
                                // Other media types go to the platform viewer, and a missing
                                // viewer or a false result throws, which the catch turns into the
                                // message's Error.
                                var viewer = DependencyService.Get<IMediaViewer> ();
                                if (viewer == null || !await viewer.OpenMedia (message.DataFile, message.MediaType)) {
                                    throw new Exception (AppResources.ExceptionCannotOpenMessage);
                                }
                                break;
                        }
                    } catch (Exception ex) {
                        message.Error = String.Format (AppResources.ExceptionCannotOpenMessageReason, ex.Message);
                    }
                }
            }
        }

        bool CanAttachFiles () {
            return Manager != null && Manager.CanAttachFiles.Value;
        }

        bool HasNewMessages () {
            return Manager.HasNewMessages.Value;
        }
    }
}
