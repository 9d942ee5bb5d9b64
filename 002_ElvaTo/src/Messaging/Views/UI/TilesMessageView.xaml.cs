/*
 * Hosts tile-based message content and picks one of three view models according to which
 * Initialize overload is called. A zone alone gives LocationViewModel, a zone with a manager and
 * messages gives TilesMixedViewModel, and a server with messages gives TilesMessageViewModel.
 * RefreshAsync then dispatches on the current view model's type under a lock shared by every
 * instance. Dispose marks the view disposed and drops the view model; a later Initialize clears
 * the flag, so an instance can be reused. IsChanged and CancelBackButton let a caller decide
 * whether to reinitialize and whether back navigation becomes a reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared.Helpers;
using ElvaTo;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Garlatia;
using ElvaTo.Garlatia.ActionTiles;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static System.Console;

namespace ElvaTo.Messaging.Views.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TilesMessageView : ContentView, IMessagingUIView, IDisappearable, IDisposable
    {
        /// <summary>
        /// The mutex is static, so refreshes of all TilesMessageView instances run one at a time.
        /// </summary>
        private static readonly AsyncLock RefreshMutex = new AsyncLock();

        public GeoLocationModel Zone { get; private set; }
        public TaldaTec Server { get; private set; }
        public IList<Message> Messages { get; private set; }

        public MessagesPageContext Manager { get; private set; }

        /// <summary>
        /// Because of ConfigureAwait(false), code after acquiring the lock may continue off the UI
        /// thread.
        /// </summary>
        private static ConfiguredTaskAwaitable<IDisposable> RefreshLock => RefreshMutex.LockAsync().ConfigureAwait(false);

        private ILocationViewModel currentLocationViewModel;

        public ILocationViewModel CurrentLocationViewModel
        {
            get => currentLocationViewModel;
            // The change event is raised on every set, even when the value is the same.
            set { currentLocationViewModel = value; OnPropertyChanged(nameof(CurrentLocationViewModel)); }
        }

        /// <summary>
        /// Missing data on either side counts as changed. Otherwise the hostnames are compared
        /// ignoring case, then the counts, then each message in order using Message's equality.
        /// Example: hosts "Srv" and "srv" with equal message lists give false.
        /// </summary>
        public bool IsChanged(TaldaTec server, List<Message> messages)
        {
            if (Messages == null || messages == null) return true;
            if (Server == null || server == null) return true;

            if (!string.Equals(Server.Hostname, server.Hostname, StringComparison.CurrentCultureIgnoreCase)) return true;

            if (Messages.Count != messages.Count) return true;

            return !Messages.SequenceEqual(messages);
        }

        public TilesMessageView()
        {
            InitializeComponent();
            BindingContext = this;
        }

        public TilesMessageView(MessagesPageContext manager)
        {
            Manager = manager;


            InitializeComponent();

            BindingContext = this;
        }

        public void Initialize(ImageCacheManager cacheManager, GeoLocationModel zone)
        {
            Zone = zone;
            Server = zone?.Source;
            Manager = null;
            Messages = null;

            // A view model of the wanted type is kept; any other is disposed and replaced.
            if (!(CurrentLocationViewModel is LocationViewModel))
            {
                (CurrentLocationViewModel as IDisposable)?.Dispose();

                CurrentLocationViewModel = new LocationViewModel(new ActionTilesFactory(cacheManager));
            }

            // Resetting the flag makes a previously disposed view refreshable again.
            disposed = false;
        }
        public void Initialize(ImageCacheManager cacheManager, GeoLocationModel zone, MessagesPageContext manager, IList<Message> messages)
        {
            Zone = zone;
            Server = zone?.Source;
            Manager = manager;
            Messages = messages;

            if (!(CurrentLocationViewModel is TilesMixedViewModel))
            {
                (CurrentLocationViewModel as IDisposable)?.Dispose();

                CurrentLocationViewModel = new TilesMixedViewModel(new MixedTilesFactory(cacheManager));
            }

            disposed = false;
        }
        public void Initialize(ImageCacheManager cacheManager, TaldaTec server, IList<Message> messages)
        {
            // This overload leaves Manager untouched, so TilesMessageViewModel refreshes with
            // whatever manager an earlier constructor or Initialize call set.
            Zone = null;
            Server = server;
            Messages = messages;

            if (!(CurrentLocationViewModel is TilesMessageViewModel))
            {
                (CurrentLocationViewModel as IDisposable)?.Dispose();

                CurrentLocationViewModel = new TilesMessageViewModel(new MessagingTilesFactory(cacheManager));
            }


            disposed = false;
        }

        bool disposed;
        public async Task RefreshAsync()
        {
            try
            {
                // After Dispose the view is disabled instead of refreshed, until Initialize runs
                // again.
                if (disposed)
                {
                    Messager.LogTrace("[MESSAGING][TESTTT][AA]", "TilesMessageView DISPOSED!!!!");

                    this.IsEnabled = false;

                    return;
                }

                using (await RefreshLock)
                {
                    if (this.CurrentLocationViewModel is LocationViewModel locationViewModel)
                    {
                        await locationViewModel.RefreshAsync(Zone);
                    }
                    else if (this.CurrentLocationViewModel is TilesMixedViewModel mixedViewModel)
                    {
                        // These refreshes run synchronously; only the variable subscriptions they
                        // start go on after the lock is released.
                        mixedViewModel.Refresh(Manager, Zone, Messages);
                    }
                    else if (this.CurrentLocationViewModel is TilesMessageViewModel messageViewModel)
                    {
                        messageViewModel.Refresh(Manager, Server, Messages);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers awaiting RefreshAsync never see
                // them.
                Messager.LogError("[MESSAGING]", $"Navigation error: {ex.Message} | {ex.StackTrace}");
            }
        }

        public void UpdateChat(Chat chat)
        {
        }

        public void OnAppearing()
        {
            locationView?.OnAppearing();
        }

        public void OnDisappearing()
        {
            locationView?.OnDisappearing();
        }

        public void Dispose()
        {
            // The flag is checked only at the start of RefreshAsync, so a refresh that is already
            // past that check keeps going with the view model disposed here.
            disposed = true;

            (CurrentLocationViewModel as IDisposable)?.Dispose();

            CurrentLocationViewModel = null;
            locationView?.Dispose();
        }

        public void SendCloseMessage()
        {
            try
            {
                // This picks the newest message that carries a back value. Example: of two such
                // messages, the one with the later Date is sent. OrderByDescending is stable, so
                // among equal dates the earliest in the list wins.
                var message = Messages?
                    .Where(x => !string.IsNullOrEmpty(x?.ExtraBackValue))
                    .OrderByDescending(x => x.Date)
                    .FirstOrDefault();

                if (message != null)
                {
                    // The command runs without a CanExecute check, and a null Manager throws here
                    // and ends in the log below.
                    Manager.AutoResponseCommand.Execute((message.ExtraBackValue, message.MessageID));
                }
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex, null);
            }
        }

        /// <summary>
        /// Returns true when a back reply was due and was sent in place of normal back navigation;
        /// without a manager no reply can be sent, so back is not held.
        /// </summary>
        public bool CancelBackButton()
        {
            // Comparing to true turns a null Messages into false.
            if (Manager != null && Messages?.Any(x => !string.IsNullOrEmpty(x?.ExtraBackValue)) == true)
            {
                SendCloseMessage();

                return true;
            }

            return false;
        }
    }
}
