/*
 * Builds the messaging settings page as a single table section whose pickers and switches take
 * their starting values from AppConfiguration.Config and write each change straight back. The
 * expiration picker shows labels from a local hour-to-label dictionary and maps the chosen label
 * back to its hour key before storing it. Restrictions decide which cells are enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using Net.Shared.Helpers;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.Configuration
{
    public class MessagingSettingsPage : ContentPage
    {
        public MessagingSettingsPage()
        {
            // Initialize toolbar properties.
            this.IconImageSource = "SettingsMessages.png";
            if (Device.RuntimePlatform == "iOS")
                this.Title = AppResources.TitleMessaging;

            // Initialize constant values.
            var expirationPeriods = new Dictionary<int, string>
            {
                { 0, AppResources.EnumTimeRangeUnlimited },
                { 1, AppResources.EnumTimeRangeHour },
                { 24, AppResources.EnumTimeRangeDay },
                { 168, AppResources.EnumTimeRangeWeek },
                { 720, AppResources.EnumTimeRangeMonth },
                { 8760, AppResources.EnumTimeRangeYear },
            };

            // Initialize cell controls.
            var muteNotificationsCell = new SvSwitchCell
            {
                IsEnabled = AppConfiguration.Restrictions.MuteMessagingNotificationsEnabled,
                Label = AppResources.LabelMuteMessagingNotifications,
                On = AppConfiguration.Config.MuteMessagingNotifications,
            };
            var invertedMessagesCell = new SvSwitchCell
            {
                IsEnabled = AppConfiguration.Restrictions.InvertedMessagesEnabled,
                Label = AppResources.LabelInvertedMessages,
                On = AppConfiguration.Config.InvertedMessages,
            };
            // The handlers are attached after On is set, so the initial values are not written
            // back.
            muteNotificationsCell.ValueChanged += on => AppConfiguration.Config.MuteMessagingNotifications = on;
            invertedMessagesCell.ValueChanged += on => AppConfiguration.Config.InvertedMessages = on;

            // Initialize the messages section.
            var messagesSection = new TableSection(AppResources.TitleMessagingProperties)
            {
                new SvPickerCell<decimal>((cell, item) => {
                    // Stores the pick times 1000, so 0.8 becomes 800, and the read divides by
                    // 1000m to show it again; items run from 0.6 to 5.5 in steps of 0.1.
                    AppConfiguration.Config.MessageForegroundPollingInterval = (int)(item * 1000);
                })
                {
                    IsEnabled = AppConfiguration.Restrictions.MessageForegroundPollingIntervalEnabled,
                    Label = AppResources.LabelMessageForegroundPollingInterval,
                    AutoNullItemLabel = true,
                    ItemsSource = Enumerable.Range(1, 50).Select(i => 0.5m + (0.1m * i)),
                    SelectedItem = AppConfiguration.Config.MessageForegroundPollingInterval / 1000m,
                },
                new SvPickerCell<int>((cell, item) => {
                    // Items 1 to 120 are stored times 1000; the read uses integer division, so a
                    // stored 1500 would show as 1.
                    AppConfiguration.Config.MessageBackgroundPollingInterval = item * 1000;
                })
                {
                    IsEnabled = AppConfiguration.Restrictions.MessageBackgroundPollingIntervalEnabled,
                    Label = AppResources.LabelMessageBackgroundPollingInterval,
                    AutoNullItemLabel = true,
                    ItemsSource = Enumerable.Range(1, 120),
                    SelectedItem = AppConfiguration.Config.MessageBackgroundPollingInterval / 1000,
                },
                new SvPickerCell<string>((cell, item) => {
                    // The picker holds label strings, so the chosen label is looked up back to its
                    // hour key, with 24 passed as the default for a label that is not found.
                    AppConfiguration.Config.MessageExpirationPeriodInHours = expirationPeriods.GetKeyOrDefault(item, 24);
                })
                {
                    // A stored hour count with no entry in the dictionary gives null as the
                    // selected item.
                    IsEnabled = AppConfiguration.Restrictions.MessageExpirationPeriodInHoursEnabled,
                    Label = AppResources.LabelMessageExpirationPeriodInHours,
                    AutoNullItemLabel = true,
                    ItemsSource = expirationPeriods.Values,
                    SelectedItem = expirationPeriods.GetValueOrDefault(AppConfiguration.Config.MessageExpirationPeriodInHours, null),
                },
                muteNotificationsCell,
                invertedMessagesCell,
            };

            // Initialize the settigns page table.
            var root = new TableRoot() { messagesSection };

            // Add content to the page.
            this.Content = new SvTableView()
            {
                Intent = TableIntent.Settings,
                RowHeight = Device.RuntimePlatform == "iOS" ? 65 : 40,
                HasUnevenRows = true,
                Root = root,
            };
        }
    }
}
