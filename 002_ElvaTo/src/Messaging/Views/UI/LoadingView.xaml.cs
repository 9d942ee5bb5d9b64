/*
 * Shows a chat message as a loading placeholder, with its text and title taken from the message
 * and the text falling back to a localized loading label. The three-argument constructor stores
 * the server, manager and message, then binds the view to itself. When the message carries a back
 * value, the back button is consumed and that value is sent, with the message ID, through the
 * manager's auto-response command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Newtonsoft.Json;
using ElvaTo.Messaging.Interfaces;
using SignaturePad.Forms;
using ElvaTo.Models;

namespace ElvaTo.Messaging.Views.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingView : ContentView, IMessagingUIView
    {
        public MessagesPageContext Manager { get; }
        public Message Message { get; }
        public TaldaTec Server { get; }

        public string LoadingText
        {
            get
            {
                // Text that is only whitespace counts as empty, so the default label is shown
                // instead.
                if (!string.IsNullOrWhiteSpace(Message?.Text))
                    return Message.Text;
                else
                    return ElvaTo.Resources.AppResources.LabelLoading;
            }
        }

        public string Title
        {
            get
            {
                return Message?.ExtraTitle;
            }
        }

        public LoadingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There is nothing to reload, so yielding only keeps the method asynchronous.
        /// </summary>
        async public Task RefreshAsync()
        {
            await Task.Yield();
        }
        public void UpdateChat(Chat chat)
        {
        }

        public LoadingView(TaldaTec server,MessagesPageContext manager, Message message)
        {
            Server = server;
            Message = message;
            Manager = manager;
            InitializeComponent();
            BindingContext = this;

            // These notifications make the bindings re-read the get-only values after the binding
            // context is set.
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(LoadingText));

        }
        public void SendCloseMessage()
        {
            // Any exception from the command is logged rather than passed on to the back-button
            // caller.
            try
            {
                if (!String.IsNullOrEmpty(Message?.ExtraBackValue))
                    Manager.AutoResponseCommand.Execute((Message.ExtraBackValue, Message.MessageID));

            }
            catch (Exception e)
            {
                Net.Shared.Helpers.Messager.LogError("[MESSAGING]", e);
            }
        }
        public bool CancelBackButton()
        {
            if (!String.IsNullOrEmpty(Message?.ExtraBackValue))
            {
                SendCloseMessage();
                // Returning true tells the caller that the back press was handled here.
                return true;
            }
            return false;
        }
    }
}
