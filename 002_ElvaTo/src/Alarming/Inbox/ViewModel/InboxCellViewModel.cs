/*
 * A list cell for one inbox alarm whose look follows its Unread flag. While unread it shows a bold
 * font, a themed ribbon and an icon for its event code. Once read it shows a plain font, a white
 * ribbon and the read icon. Setting EventCode replaces the displayed Value with the enum's
 * description, and EventTimeInformation turns the timestamp into a relative label. A tap either
 * toggles selection when tap-to-select is on, or marks the alarm read and opens its variable
 * details page. A long press toggles selection only where selection is allowed.
 */
using System;
using System.Globalization;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Alarming.Inbox.Dependencies;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.ViewModels.Cells;
using ElvaTo.VariableDetails.Page;
using ElvaTo.VariableDetails.ViewModel;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Alarming.Inbox.ViewModel
{
    public class InboxCellViewModel : ListViewCellBaseViewModel
    {
        public FontAttributes UnreadFont => Unread.Value ? FontAttributes.Bold : FontAttributes.None;

        public Command LongPressCommand { get; set; }

        public Command TappedCommand { get; set; }

        public ValueProperty<bool> Unread { get; set; }

        /// <summary>
        /// Read cells share one icon, and only unread cells show the icon for their event code.
        /// </summary>
        public override string ImagePath
        {
            get
            {
                if (!Unread.Value)
                {
                    return ImageConfig.AlarmRead;
                }
                return ImageConfig.AlarmEventImage(EventCode);
            }
        }

        public Color RibbonColor => Unread.Value ? Color.FromHex(AppHexColors.Theme40) : Color.White;

        public String UniqueId { get; set; }

        private AlarmSupportedEventCode _eventCode;
        public AlarmSupportedEventCode EventCode
        {
            get { return _eventCode; }
            set
            {
                _eventCode = value;
                // This overwrites any Value set earlier. InboxViewModel sets Value to the enum
                // name in the object initializer before EventCode, so the description is what ends
                // up displayed.
                Value.Value = EnumDescriptionConverter.Instance.Convert(value, typeof(string), "Description", CultureInfo.CurrentCulture).ToString();
                // ImagePath is raised too because the unread icon depends on the event code.
                OnPropertyChanged("ImagePath", "EventCode");
            }
        }

        public override string EventTimeInformation
        {
            get
            {
                var alarmTimeInformation = "";

                // The difference is in fractional minutes. Examples: 1.5 gives "just now" (so does
                // a future timestamp, which yields a negative value); 45.7 is truncated to 45 and
                // passed to GetNumResource to choose the one, few or many-minutes form.
                var timeDifference = (DateTime.Now - TimeStamp.Value).TotalMinutes;

                if (timeDifference < 2)
                    alarmTimeInformation = AppResources.EnumTimeEventJustNow;
                else if (timeDifference < 60)
                    alarmTimeInformation = Net.Shared.Helpers.Resources.GetNumResource((int)timeDifference, null, AppResources.EnumTimeEventOneMinute, AppResources.EnumTimeEventFewMinutes,
                        AppResources.EnumTimeEventManyMinutes);
                else if (DateTime.Now.Date == TimeStamp.Value.Date)
                    alarmTimeInformation = string.Format(AppResources.EnumTimeEventToday, TimeStamp.Value);
                else if (DateTime.Now.Date.AddDays(-1).Date == TimeStamp.Value.Date)
                    alarmTimeInformation = string.Format(AppResources.EnumTimeEventYesterday, TimeStamp.Value);

                // Anything older falls back to the culture's short date and time pattern.
                if (String.IsNullOrEmpty(alarmTimeInformation))
                    alarmTimeInformation = TimeStamp.Value.ToString("g");

                return alarmTimeInformation;
            }

        }

        public InboxCellViewModel(string variableName, Models.TaldaTec source, bool unread, INavigation navigation) : base(variableName, source)
        {
            Unread = new ValueProperty<bool>(unread);

            // UnreadFont, RibbonColor and ImagePath are computed from Unread, so each change
            // re-raises all three.
            Unread.PropertyChanged += (sender, args) => {
                OnPropertyChanged("UnreadFont");
                OnPropertyChanged("RibbonColor");
                OnPropertyChanged("ImagePath");
            };
            
            TappedCommand = new Command(async x => {

                // In tap-to-select mode a tap only toggles selection; it neither marks the alarm
                // read nor navigates.
                if (SelectionOnTap.Value && SelectionEnabled)
                {
                    Selected.Value = !Selected.Value;
                    return;
                }

                // Set before navigating. InboxViewModel watches this flag and saves the read state
                // through the reader.
                Unread.Value = false;

                var provider = new VariableDetailsProvider(Source, Identifier, Core.Const.VariableTypes.Alarm);
                var variable = new VariableViewModel(provider);

                var page = new VariableDetailsPage(variable);
                // The page is pushed first and loads its data afterwards, so it appears before
                // InitializeAsync completes.
                await navigation.PushAsync(page);
                await page.InitializeAsync();
            });

            LongPressCommand = new Command(x => {
                // Cells with selection disabled ignore long presses.
                if (!SelectionEnabled)
                    return;
                Selected.Value = !Selected.Value;
            });
        }
    }
}
