/*
 * Shows a ZXing camera scanner inside a chat message and, once a non-empty code is read, sends its
 * text as an auto-response tied to that message, then switches to a success panel. OnAppearing
 * recomputes which of the scan, error and success panels is visible from the scanned flag and the
 * camera permission. OnDisappearing stops the camera.
 */
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Models;
using System;
using System.Threading.Tasks;
using ElvaTo.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace ElvaTo.Messaging.Views.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRMessageView : ContentView, Interfaces.IMessagingUIView, IDisappearable
    {
        /// <summary>
        /// Set before dispatching to the main thread and cleared in the finally block there, so
        /// scan results arriving in between are dropped.
        /// </summary>
        private bool detecting;
        /// <summary>
        /// Never reset in this class, so once a code is sent only the success panel shows.
        /// </summary>
        private bool scanned;

        public MessagesPageContext Manager { get; }

        public Message Message { get; }

        public TaldaTec Server { get; }

        public Cached<Color> ChatColor { get; set; }

        public QRMessageView()
        {
            InitializeComponent();
        }

        public QRMessageView(TaldaTec server, MessagesPageContext manager, Message message)
        {
            Server = server;
            Message = message;
            Manager = manager;

            InitializeComponent();

            scanView.Options.AutoRotate = true;
            scanView.Options.TryHarder = true;

            BindingContext = this;
            // Called without awaiting, so the panels update only after the permission check
            // completes.
            OnAppearing();
        }

        private static async Task<bool> IsScanAllowed()
        {
            try
            {
                // Any exception from the permission check counts as denied, which shows the error
                // panel.
                return await AppContext.PermissionsCheck<Permissions.Camera>();
            }
            catch
            {
                return false;
            }
        }

        public async Task RefreshAsync()
        {
            Messager.LogTrace("[MESSAGING][FILEEEE]", $"Refresh Server={Server?.Host} ({Server?.Id}) ViewType={ViewTypes.QRInput} MessageID={Message?.MessageID}");
            await Task.Yield();
        }

        public void UpdateChat(Chat chat)
        {
            ChatColor?.UpdateCache();
        }

        public async void OnAppearing()
        {
            // Not scanned and allowed shows the scanner; not scanned and denied shows the error
            // panel; scanned shows only the success panel.
            scanView.IsVisible = !scanned && await IsScanAllowed();
            errorView.IsVisible = !scanned && !scanView.IsVisible;
            successView.IsVisible = scanned;
            scanView.IsScanning = scanView.IsVisible;
        }

        public void OnDisappearing()
        {
            scanView.IsScanning = false;
        }

        private void ScanView_OnScanResult(Result e)
        {
            if (detecting) return;
            detecting = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Messager.LogInfo("[GARLATIA]", $"Barcode scanned: text={e.Text}. The barcode's format is {e.BarcodeFormat}");
                    if (!string.IsNullOrEmpty(e.Text))
                    {
                        SendMessage(e.Text);
                        // SendMessage catches its own exceptions, so this still runs and the
                        // success panel shows even if the command failed.
                        scanned = true;
                        OnAppearing();
                    }
                }
                catch (Exception ex)
                {
                    Messager.Error(ex);
                }
                finally
                {
                    detecting = false;
                }
            });
        }
        public void SendMessage(string text)
        {
            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    // The command receives a tuple of the scanned text and this message's ID.
                    Manager.AutoResponseCommand.Execute((text, Message.MessageID));
                }
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex);
            }

        }
        public bool CancelBackButton()
        {
            // Returns true only when a non-empty ExtraBackValue was passed to SendMessage.
            if (!string.IsNullOrEmpty(Message?.ExtraBackValue))
            {
                SendMessage(Message.ExtraBackValue);
                return true;
            }

            return false;
        }
    }
}
