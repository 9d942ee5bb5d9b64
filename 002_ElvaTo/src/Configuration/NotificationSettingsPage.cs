/*
 * Settings page for alarm notifications, built entirely in the constructor as a table of switch
 * and picker cells. Each cell starts from the current configuration, is enabled or disabled by the
 * matching restriction flag, and writes its new value straight back to the configuration when
 * changed, so there is no separate save step. The contextual-alarms switch appears only when
 * location services are in use, and the sound picker only on iOS; choosing a different sound also
 * renews the push subscription and plays a preview.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.Resources;
using ElvaTo.Helpers;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using Xamarin.Forms;

namespace ElvaTo.Configuration
{
    public class NotificationSettingsPage : ContentPage
    {
        public NotificationSettingsPage()
        {
            IconImageSource = "SettingsNotifcations.png";
            // Only iOS gets a page title; the icon is set on every platform.
            if (Device.RuntimePlatform == Device.iOS)
                Title = AppResources.TitleNotifications;

            var notifications = new SvSwitchCell 
            {
                IsEnabled = AppConfiguration.Restrictions.MuteAlarmNotificationsEnabled,
                Label = AppResources.LabelMuteAlarmNotifications,
                On = AppConfiguration.Config.MuteAlarmNotifications,
            };
            notifications.ValueChanged += on =>
            {
                AppConfiguration.Config.MuteAlarmNotifications = on;
            };

            var inverted = new SvSwitchCell 
            {
                IsEnabled = AppConfiguration.Restrictions.InvertedOrderAlarmsEnabled,
                Label = AppResources.InvertedOrderAlarms,
                On = AppConfiguration.Config.InvertedOrderAlarms,
            };
            inverted.ValueChanged += on =>
            {
                AppConfiguration.Config.InvertedOrderAlarms = on;
            };

            var notificationSection = new TableSection(AppResources.TitleNotifications)
            {
                notifications
            };

            // Without location services the notifications section holds just the mute switch.
            if (AppConfiguration.Config.UsesLocationsServices)
            {
                var contextual = new SvSwitchCell 
                {
                    IsEnabled = AppConfiguration.Restrictions.ContextualAlarmsEnabled,
                    Label = AppResources.LabelContextualAlarms,
                    On = AppConfiguration.Config.ContextualAlarms,
                };
                contextual.ValueChanged += on =>
                {
                    AppConfiguration.Config.ContextualAlarms = on;
                };
                notificationSection.Add(contextual);
            }

            var alarmingSection = new TableSection(AppResources.TitleAlarmingProperties)
            {
                inverted,
                new SvPickerCell<int>((cell, item) =>
                {
                    AppConfiguration.Config.AlarmsForegroundPollingInterval = item;
                })
                {
                    IsEnabled = AppConfiguration.Restrictions.AlarmsForegroundPollingIntervalEnabled,
                    Label = AppResources.LabelAlarmsForegroundPollingInterval,
                    AutoNullItemLabel = true,
                    ItemsSource = Enumerable.Range(1, 10),
                    SelectedItem = AppConfiguration.Config.AlarmsForegroundPollingInterval,
                },
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Keys are sound file names and values their display labels; the picker lists
                // labels, so a selection has to be mapped back to its key. The first entry pairs
                // an empty key with the default-sound label.
                var soundsDic = new Dictionary<string, string>
                {
                    { string.Empty, AppResources.LabelDefaultSound },
                    { "CollisionAlarm.caf", AppResources.LabelSoundCollisionAlarm },
                    { "Computer.caf", AppResources.LabelSoundComputer },
                    { "HandBell.caf", AppResources.LabelSoundHandBell },
                    { "ScifiAlarm.caf", AppResources.LabelSoundSciFiAlarm },
                };

                alarmingSection.Add(new SvPickerCell<string>((cell, value) =>
                {
                    // Maps the chosen label back to its file name, with the configured default
                    // sound as fallback, and returns early when that equals the stored sound, so
                    // reselecting the same item neither resubscribes nor plays a preview.
                    var alarmNotificationsSound = CollectionHelper.GetKeyOrDefault(soundsDic, value, AppConfiguration.DefaultValues.AlarmNotificationsSound);

                    if (AppConfiguration.Config.AlarmNotificationsSound == alarmNotificationsSound)
                        return;

                    AppConfiguration.Config.AlarmNotificationsSound = alarmNotificationsSound;
                    // The resubscription task is handed to SilentRun rather than awaited, since
                    // this callback is synchronous.
                    TaskExtensions.SilentRun(Singleton<PushManager>.Instance.OnSubscribe(new PushSubscribeEventArgs(true)));

                    // Previews the new sound, stopping any sound already playing first and taking
                    // the extension from the stored file name. A failure here is only logged as a
                    // warning, after the setting has already been saved.
                    try
                    {
                        var audioService = Net.Shared.Kernel.Get<global::Messaging.Shared.Interfaces.IAudioService>(true);
                        if (audioService.Playing)
                            audioService.StopAudio();

                        audioService.PlayAudio(new global::Messaging.Shared.Models.MediaFile
                        {
                            Type = global::Messaging.Shared.Models.MediaTypes.Audio,
                            FilePath = AppConfiguration.Config.AlarmNotificationsSound,
                            Extension = System.IO.Path.GetExtension(AppConfiguration.Config.AlarmNotificationsSound),
                        }, null);

                        Messager.LogInfo("[SETTINGS]", "Alarm notification sound is changed to " + AppConfiguration.Config.AlarmNotificationsSound);
                    }
                    catch (Exception ex)
                    {
                        Messager.LogWarn("[SETTINGS]", "Alarm notification sound was not changed: " + ex.Message);
                    }
                })
                {
                    Label = AppResources.LabelAlarmNotificationsSound,
                    ItemsSource = soundsDic.Values,
                    SelectedItem = CollectionHelper.GetValueOrDefault(soundsDic, AppConfiguration.Config.AlarmNotificationsSound, null),
                });
            }

            var tableRoot = new TableRoot
            {
                notificationSection,
                alarmingSection
            };

            var tvTable = new SvTableView
            {
                Intent = TableIntent.Settings,
                RowHeight = Device.RuntimePlatform == Device.iOS ? 65 : 40,
                HasUnevenRows = true,
                Root = tableRoot
            };

            Content = tvTable;
        }
    }
}
