/*
 * Camera page that acts on the first decoded barcode. It closes itself and then acts by
 * ExpectedResult: it registers an account, reports the code to the geo environment as a tag, or
 * does nothing for Custom. Finally it raises Scanned with the text. OnAppearing configures and
 * starts the scanner and attaches the result handler, and OnDisappearing stops and detaches it.
 * SelectTagPage calls CheckScanAllowed before pushing this page.
 */
using Net.Shared.Helpers;
using Net.Shared;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.CustomControls;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Models;
using ElvaTo.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace ElvaTo.Garlatia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScannerPage : RootPage
    {
        public enum QRExpectedResults
        {
            Id = 0,
            Account = 1,
            Custom = 2
        }
        
        /// <summary>
        /// Set on the first result and never cleared, so each page instance handles at most one
        /// scan, even if it is shown again.
        /// </summary>
        private bool detected = false;

        public QRExpectedResults ExpectedResult { get; set; }

        /// <summary>
        /// Affects only the Id case: when false, an unrecognised tag produces no toast.
        /// </summary>
        public bool WarnOnUnknownTags { get; set; } = true;

        public event EventHandler<string> Scanned;
        public string Result { get; set; }

        public QRScannerPage()
        {
            Title = AppResources.TitleQrScanner;
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            scanView.Options.AutoRotate = true;
            scanView.Options.TryHarder = true;

            scanView.IsScanning = true;
            scanView.OnScanResult += ScanView_OnScanResult;
        }

        private void ScanView_OnScanResult(Result e)
        {
            // Results after the first are dropped. The flag is set here, before the dispatch, so
            // results that arrive while the UI work is still queued are ignored too.
            if(detected)
            {
                return;
            }

            detected = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Messager.LogInfo("[GARLATIA]", $"Barcode scanned: text={e.Text}. The barcode's format is {e.BarcodeFormat}");
                    this.Result = e.Text;
                    // The page is popped before the result is processed, so any error or toast
                    // appears after the scanner has closed.
                    await Navigation.PopAsync();

                    // An empty text skips processing, but Scanned still fires below.
                    if (!string.IsNullOrEmpty(Result))
                    {
                        switch (ExpectedResult)
                        {
                            case QRExpectedResults.Account:
                                if (!await Kernel.Get<IAccountManagement>().TryRegisterAccount(Result))
                                {
                                    Messager.Error(AppResources.ExceptionWrongAccountQR);
                                }
                                break;
                            case QRExpectedResults.Id:
                                // The toast shows only when the environment does not recognise the
                                // code and WarnOnUnknownTags is true. Id is also the mode a new
                                // page starts in, because it is the enum's zero value.
                                if (!Kernel.Get<GarlatiaEnvironment>().TagsDetected(new QrCodeModel(Result)) && WarnOnUnknownTags)
                                {
                                    Messager.Toast(AppResources.ExceptionWrongZoneQR);
                                }
                                break;
                        }
                    }

                    Scanned?.Invoke(this, this.Result);
                }
                catch (Exception ex)
                {
                    Messager.Error(ex);
                }

            });
        }

        public static async Task<bool> IsScanAllowed()
        {
            return await AppContext.PermissionsCheck<Permissions.Camera>();
        }

        public static async Task<bool> CheckScanAllowed()
        {
            if (await IsScanAllowed())
            {
                return true;
            }

            Messager.Toast(AppResources.ExceptionCameraNotAllowed);
            return false;
        }

        private void ToggleTorch_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                scanView.ToggleTorch();
            });
        }

        /// <summary>
        /// Detaching here pairs with the attach in OnAppearing, so showing the page again does not
        /// add a second handler.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            scanView.IsScanning = false;
            scanView.OnScanResult -= ScanView_OnScanResult;
        }
    }
}
