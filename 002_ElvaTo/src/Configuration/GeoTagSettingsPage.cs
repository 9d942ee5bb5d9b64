/*
 * Builds a settings page whose cells take their starting values from AppConfiguration.Config and
 * write each picked value straight back to it. A switch decides whether five per-source expiration
 * pickers are shown. Its handler updates the config and calls SetupGeoTagsControls, which adds
 * those pickers to the shared geotagSection field or removes them from it. A Bluetooth section is
 * attached only on Android in maintenance mode, and a tracking section always follows. Any
 * exception raised while building the page is passed to Messager.Error.
 */
using Net.Shared.Helpers;
using System;
using System.Linq;
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.Configuration
{
    internal class GeoTagSettingsPage : ContentPage
    {
        /// <summary>
        /// These pickers are created once in the constructor and kept as fields, so
        /// SetupGeoTagsControls can add the same instances to geotagSection or take them out again.
        /// </summary>
        private SvPickerCell expirationPeriodBeaconsCell;
        private SvPickerCell expirationPeriodNfcCell;
        private SvPickerCell expirationPeriodQrCodesCell;
        private SvPickerCell expirationPeriodWifisCell;
        private SvPickerCell expirationPeriodGpsCell;
        /// <summary>
        /// Holds the switch and, while the default period is off, the five expiration pickers after
        /// it; it must exist before SetupGeoTagsControls runs.
        /// </summary>
        private TableSection geotagSection;

        public GeoTagSettingsPage()
        {
            // Failures anywhere below go to Messager.Error instead of escaping the constructor;
            // Content is assigned near the end, so an early failure leaves the page without a
            // table.
            try 
            {
                // Initialize toolbar properties.
                this.IconImageSource = "SettingsGeotag.png";
                if (Device.RuntimePlatform == "iOS")
                    this.Title = AppResources.TitleGeoLocation;

                // Initialize cell controls.
                var useDefaultExpirationPeriodCell = new SvSwitchCell
                {
                    IsEnabled = AppConfiguration.Restrictions.UseDefaultExpirationPeriodEnabled,
                    Label = AppResources.LabelUseDefaultExpirationPeriod,
                    On = AppConfiguration.Config.UseDefaultExpirationPeriod
                };
                // The handler is attached after On is set in the initializer, so the starting
                // value does not trigger it.
                useDefaultExpirationPeriodCell.ValueChanged += val => {
                    if (!AppConfiguration.Restrictions.UseDefaultExpirationPeriodEnabled)
                        return;
                    // Skipping an unchanged value keeps SetupGeoTagsControls from running its Add
                    // branch twice in a row, which would put the five pickers into the section a
                    // second time.
                    if (AppConfiguration.Config.UseDefaultExpirationPeriod == val)
                        return;
                    // Update the config and controls.
                    AppConfiguration.Config.UseDefaultExpirationPeriod = val;
                    SetupGeoTagsControls();
                };

                // Each expiration picker writes only while the default period is off; when it is
                // on, the pickers are removed and their stored values stay as they were.
                this.expirationPeriodBeaconsCell = new SvPickerCell<int>((cell, item) => {
                    if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
                        AppConfiguration.Config.ExpirationPeriodBeacons = item;
                })
                {
                    // The list is 1 to 59, then multiples of 60 up to 540, multiples of 600 up to
                    // 3000 and multiples of 3600 up to 86400, giving 97 ascending values.
                    NullItemLabel = AppResources.EnumTimeRangeUnlimited,
                    Label = AppResources.LabelExpirationPeriodBeacons,
                    ItemsSource = Enumerable.Range(1, 59)
                        .Concat(Enumerable.Range(1, 9).Select(i => i * 60))
                        .Concat(Enumerable.Range(1, 5).Select(i => i * 600))
                        .Concat(Enumerable.Range(1, 24).Select(i => i * 3600)),
                    SelectedItem = AppConfiguration.Config.ExpirationPeriodBeacons,
                };
                this.expirationPeriodNfcCell = new SvPickerCell<int>((cell, item) => {
                    if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
                        AppConfiguration.Config.ExpirationPeriodNfc = item;
                })
                {
                    // Unlike the beacon list, this one starts at 5 and steps by 5 up to 595 (119
                    // values), then joins the same 600-step and 3600-step runs, 148 values in all;
                    // the QR code, Wi-Fi and GPS pickers use the identical list.
                    NullItemLabel = AppResources.EnumTimeRangeUnlimited,
                    Label = AppResources.LabelExpirationPeriodNFC,
                    ItemsSource = Enumerable.Range(1, 119).Select(i => i * 5)
                        .Concat(Enumerable.Range(1, 5).Select(i => i * 600))
                        .Concat(Enumerable.Range(1, 24).Select(i => i * 3600)),
                    SelectedItem = AppConfiguration.Config.ExpirationPeriodNfc,
                };
                this.expirationPeriodQrCodesCell = new SvPickerCell<int>((cell, item) => {
                    if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
                        AppConfiguration.Config.ExpirationPeriodQrCodes = item;
                })
                {
                    NullItemLabel = AppResources.EnumTimeRangeUnlimited,
                    Label = AppResources.LabelExpirationPeriodQRCodes,
                    ItemsSource = Enumerable.Range(1, 119).Select(i => i * 5)
                        .Concat(Enumerable.Range(1, 5).Select(i => i * 600))
                        .Concat(Enumerable.Range(1, 24).Select(i => i * 3600)),
                    SelectedItem = AppConfiguration.Config.ExpirationPeriodQrCodes,
                };
                this.expirationPeriodWifisCell = new SvPickerCell<int>((cell, item) => {
                    if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
                        AppConfiguration.Config.ExpirationPeriodWifis = item;
                })
                {
                    NullItemLabel = AppResources.EnumTimeRangeUnlimited,
                    Label = AppResources.LabelExpirationPeriodWiFis,
                    ItemsSource = Enumerable.Range(1, 119).Select(i => i * 5)
                        .Concat(Enumerable.Range(1, 5).Select(i => i * 600))
                        .Concat(Enumerable.Range(1, 24).Select(i => i * 3600)),
                    SelectedItem = AppConfiguration.Config.ExpirationPeriodWifis,
                };
                this.expirationPeriodGpsCell = new SvPickerCell<int>((cell, item) => {
                    if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
                        AppConfiguration.Config.ExpirationPeriodGps = item;
                })
                {
                    NullItemLabel = AppResources.EnumTimeRangeUnlimited,
                    Label = AppResources.LabelExpirationPeriodGPS,
                    ItemsSource = Enumerable.Range(1, 119).Select(i => i * 5)
                        .Concat(Enumerable.Range(1, 5).Select(i => i * 600))
                        .Concat(Enumerable.Range(1, 24).Select(i => i * 3600)),
                    SelectedItem = AppConfiguration.Config.ExpirationPeriodGps,
                };

                // Initialize the geo tag section.
                this.geotagSection = new TableSection(AppResources.TitleTimeouts) { useDefaultExpirationPeriodCell };

                // Initialize the beacon section.
                var beaconSection = new TableSection(AppResources.TitleBluetoothProperties)
                {
                    new SvPickerCell<long>((cell, item) => {
                        AppConfiguration.Config.BeaconScanInterval = item;
                    }) 
                    {
                        // Items run from 600 at i = 1 to 4000 at i = 35 in steps of 100, cast to
                        // long to match the config property.
                        Label = AppResources.LabelBeaconScanInterval,
                        AutoNullItemLabel = true,
                        ItemsSource = Enumerable.Range(1, 35).Select(i => (long)(500 + i * 100)),
                        SelectedItem = AppConfiguration.Config.BeaconScanInterval,
                    },
                    new SvPickerCell<long>((cell, item) => {
                        AppConfiguration.Config.BeaconBetweenScanPeriod = item;
                    })
                    {
                        // Items are 0 to 19000 in steps of 1000, so zero is a valid choice here.
                        Label = AppResources.LabelBeaconBetweenScanPeriod,
                        AutoNullItemLabel = true,
                        ItemsSource = Enumerable.Range(0, 20).Select(i => (long)(i * 1000)),
                        SelectedItem = AppConfiguration.Config.BeaconBetweenScanPeriod,
                    },
                };

                // Initialize tracking section.
                var trackingSection = new TableSection(AppResources.TitleTrackingProperties)
                {
                    new SvPickerCell<decimal>((cell, item) => {
                        // The picker works in decimal units and the config in thousandths:
                        // choosing 1.5 stores 1500, and the read below divides by 1000m so 1500
                        // shows as 1.5 again.
                        AppConfiguration.Config.TrackingForegroundPollingInterval = (int)(item * 1000);
                    })
                    {
                        // Items run from 0.6 to 5.5 in steps of 0.1; as with the other tracking
                        // cells, IsEnabled comes from Restrictions.
                        IsEnabled = AppConfiguration.Restrictions.TrackingForegroundPollingIntervalEnabled,
                        Label = AppResources.LabelTrackingForegroundPollingInterval,
                        AutoNullItemLabel = true,
                        ItemsSource = Enumerable.Range(1, 50).Select(i => 0.5m + (0.1m * i)),
                        SelectedItem = AppConfiguration.Config.TrackingForegroundPollingInterval / 1000m,
                    },
                    new SvPickerCell<int>((cell, item) => {
                        // Whole values 1 to 120 are stored times 1000; the read uses integer
                        // division, so a stored 2500 would show as 2.
                        AppConfiguration.Config.TrackingBackgroundPollingInterval = item * 1000;
                    })
                    {
                        IsEnabled = AppConfiguration.Restrictions.TrackingBackgroundPollingIntervalEnabled,
                        Label = AppResources.LabelTrackingBackgroundPollingInterval,
                        AutoNullItemLabel = true,
                        ItemsSource = Enumerable.Range(1, 120),
                        SelectedItem = AppConfiguration.Config.TrackingBackgroundPollingInterval / 1000,
                    },
                    new SvPickerCell<int>((cell, item) => {
                        // The picker offers 0 to 990 in steps of 10, and the config stores the
                        // item divided by 100, so 250 becomes 2.5. The read multiplies back and
                        // rounds to int.
                        AppConfiguration.Config.TrackingMinimumDistance = item / 100.0d;
                    })
                    {
                        IsEnabled = AppConfiguration.Restrictions.TrackingMinimumDistanceEnabled,
                        Label = AppResources.LabelTrackingMinimumDistance,
                        AutoNullItemLabel = true,
                        ItemsSource = Enumerable.Range(0, 100).Select(i => i * 10),
                        SelectedItem = (int)Math.Round(AppConfiguration.Config.TrackingMinimumDistance * 100.0d),
                    },
                    new SvPickerCell<int>((cell, item) => {
                        AppConfiguration.Config.TrackingMaximumTime = item;
                    })
                    {
                        // Items are 0 to 10 one by one, then (i - 9) * 10, giving 20 at i = 11 and
                        // 590 at i = 68; the pick is stored with no scaling.
                        IsEnabled = AppConfiguration.Restrictions.TrackingMaximumTimeEnabled,
                        Label = AppResources.LabelTrackingMaximumTime,
                        AutoNullItemLabel = true,
                        ItemsSource = Enumerable.Range(0, 69).Select(i => i <= 10 ? i : (i - 9) * 10),
                        SelectedItem = AppConfiguration.Config.TrackingMaximumTime,
                    },
                };

                // Initialize the settigns page table.
                var root = new TableRoot() { this.geotagSection, };
                // The Bluetooth section is built on every platform but attached only on Android
                // with MaintenanceMode set; tracking is added after it, so the order stays geotag,
                // Bluetooth, tracking.
                if (Device.RuntimePlatform == "Android" && AppConfiguration.Config.MaintenanceMode)
                    root.Add(beaconSection);
                root.Add(trackingSection);

                // Add content to the page.
                this.Content = new SvTableView()
                {
                    Intent = TableIntent.Settings,
                    RowHeight = Device.RuntimePlatform == "iOS" ? 65 : 40,
                    HasUnevenRows = true,
                    Root = root,
                };

                // Initialize default settings.
                SetupGeoTagsControls();
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        /// <summary>
        /// Mirrors UseDefaultExpirationPeriod into geotagSection: when it is on, the five pickers
        /// are removed; when it is off, they are appended after the switch in a fixed order. It
        /// runs once at the end of construction and again on each real change of the switch.
        /// Removing a cell that is not in the section leaves the section unchanged, so the first
        /// call with the default on does no harm.
        /// </summary>
        private void SetupGeoTagsControls()
        {
            if (AppConfiguration.Config.UseDefaultExpirationPeriod)
            {
                this.geotagSection.Remove(this.expirationPeriodBeaconsCell);
                this.geotagSection.Remove(this.expirationPeriodNfcCell);
                this.geotagSection.Remove(this.expirationPeriodQrCodesCell);
                this.geotagSection.Remove(this.expirationPeriodWifisCell);
                this.geotagSection.Remove(this.expirationPeriodGpsCell);
            }
            else
            {
                // Add appends without checking for duplicates, so this branch must run only when
                // the section does not already hold the pickers.
                this.geotagSection.Add(this.expirationPeriodBeaconsCell);
                this.geotagSection.Add(this.expirationPeriodNfcCell);
                this.geotagSection.Add(this.expirationPeriodQrCodesCell);
                this.geotagSection.Add(this.expirationPeriodWifisCell);
                this.geotagSection.Add(this.expirationPeriodGpsCell);
            }
        }
    }
}
