/*
 * A view model for one alarm row in a list. It turns the alarm's event code into display text, an
 * icon and a set of context actions, and it wires tap, long-press and swipe gestures. Setting
 * EventCode drives everything else: it rewrites Value, rebuilds CustomContextActions and raises
 * change notifications for the derived flags. Each context action calls Ack, Mask or UnMask. Each
 * of these creates an AlarmCommander over Source, sets Loading around the call and reports any
 * failure through Messager. EventTimeInformation shows the timestamp relative to the current local
 * time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using ElvaTo.Alarming.ViewModel;
using ElvaTo.ViewModels.Cells;
using Net.Shared.Helpers;
using ElvaTo.Alarming.List.Dependencies;
using ElvaTo.Models;
using ElvaTo.Alarming.List.Interfaces;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.VariableDetails.Page;
using ElvaTo.VariableDetails.ViewModel;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using AlarmCommander = ElvaTo.Alarming.List.Dependencies.AlarmCommander;
using Misc = Net.Shared.Helpers.Misc;

namespace ElvaTo.Alarming.List.ViewModel
{
    public class AlarmListCellViewModel : ListViewCellBaseViewModel, IAlarmListCellViewModel
    {   
        #region Commands

        public Command TapCommand { get; set; }
        
        public Command LongPressCommand { get; set; }
        public Command SwipeLeftCommand { get; set; }
        public Command SwipeRightCommand { get; set; }

        #endregion


        #region Properties

        /// <summary>
        /// Written only through the EventCode setter, so the text, actions and flags that depend on
        /// it are refreshed together.
        /// </summary>
        private AlarmSupportedEventCode _eventCode;
        
        /// <summary>
        /// True only for the two not-acknowledged codes; this decides whether an Ack entry is put
        /// into the context actions.
        /// </summary>
        public bool CanAck => EventCode == AlarmSupportedEventCode.AlarmOnNotAck
                                || EventCode == AlarmSupportedEventCode.AlarmOffNotAck;

        public bool IsMasked => EventCode == AlarmSupportedEventCode.AlarmUserMasked; 

        public AlarmSupportedEventCode EventCode
        {
            get => this._eventCode;
            // The field is stored first because UpdateCustomContextActions reads CanAck and
            // IsMasked, which come from EventCode. There is no equality check, so assigning the
            // same code still rebuilds everything and raises notifications again.
            set
            {
                this._eventCode = value;
                // Value receives the enum member's description text through the shared converter,
                // using the current UI culture.
                Value.Value = EnumDescriptionConverter.Instance.Convert(value, typeof(string), "Description", CultureInfo.CurrentCulture).ToString();
                UpdateCustomContextActions();
                // ImagePath, CanAck and IsMasked are computed properties with no notifications of
                // their own, so the bound view learns of their changes only from this call.
                OnPropertyChanged(nameof(ImagePath), nameof(CanAck), nameof(IsMasked), nameof(EventCode));
            }
        }
        
        public string UniqueId { get; set; }

        #endregion

        
        
        
       
        public AlarmListCellViewModel(string variableName, TaldaTec source, INavigation navigation)
            : base(variableName, source)
        {
            // The handler is attached before ShowContextActions is set to true, so that assignment
            // can rebuild the action list whenever it raises a change.
            ShowContextActions.PropertyChanged += (sender, e) => UpdateCustomContextActions();
            ShowContextActions.Value = true;

            //Action open variable details 
            TapCommand = new Command(async () =>
            {
                // In selection-on-tap mode, a tap toggles selection instead of navigating.
                // Navigation happens only when that mode is off or selection is disabled.
                if (SelectionOnTap.Value && SelectionEnabled)
                    ReverseSelected();
                else
                {
                    // The details page reads the alarm through a provider keyed by Source,
                    // Identifier and the Alarm variable type.
                    var page = new VariableDetailsPage(new VariableViewModel(new VariableDetailsProvider(Source, Identifier, Core.Const.VariableTypes.Alarm)));
                    // The page is pushed before InitializeAsync runs, so it appears first and then
                    // loads its data.
                    await navigation.PushAsync(page);
                    await page.InitializeAsync();
                }
            });

            //On LongPress selecting object if SelectionEnabled
            LongPressCommand = new Command(() =>
            {
                // A long press can only select; it never clears an existing selection.
                if (!SelectionEnabled)
                    return;

                Selected.Value = true;
            });


            //Action When Swipe Right to hide partial context toolbar
            SwipeRightCommand = new Command(() =>
            {
                // The list is empty only when ShowContextActions is false, because otherwise a
                // Mask or Unmask entry is always added. In that case swiping leaves ActionsVisible
                // unchanged.
                if (CustomContextActions == null || !CustomContextActions.Any())
                    return;

                ActionsVisible.Value = false;
            });
            //Action When Swipe Left to show partial context toolbar
            SwipeLeftCommand = new Command(() =>
            {
                if (CustomContextActions == null || !CustomContextActions.Any())
                    return;

                ActionsVisible.Value = true;
            });
        }

        public override string ImagePath => ImageConfig.AlarmEventImage(EventCode);

        #region Commands

        /// <summary>
        /// This is async void, so callers cannot await it or see its errors. Exceptions are caught
        /// here and shown as a message, and the finally block clears Loading even after a failure.
        /// EventCode is not changed by this method.
        /// </summary>
        public async void Ack()
        {
            try
            {
                Loading.Value = true;
                IAlarmCommander alarmCommander = new AlarmCommander(Source);

                await alarmCommander.Ack(Identifier);
            }
            catch (Exception e)
            {
                await Messager.ErrorAsync(e.Message);
            }
            finally
            {
                Loading.Value = false;
            }
        }

        /// <summary>
        /// Follows the same pattern as Ack: a new commander for each call, Loading set while it
        /// runs and errors sent to Messager.
        /// </summary>
        public async void Mask()
        {
            try
            {
                Loading.Value = true;
                IAlarmCommander alarmCommander = new AlarmCommander(Source);

                await alarmCommander.Mask(Identifier);
            }
            catch (Exception e)
            {
                await Messager.ErrorAsync(e.Message);
            }
            finally
            {
                Loading.Value = false;
            }
        }

        /// <summary>
        /// Follows the same pattern as Mask, sending UnMask for this Identifier.
        /// </summary>
        public async void UnMask()
        {
            try
            {
                Loading.Value = true;
                IAlarmCommander alarmCommander = new AlarmCommander(Source);

                await alarmCommander.UnMask(Identifier);
            }
            catch (Exception e)
            {
                await Messager.ErrorAsync(e.Message);
            }
            finally
            {
                Loading.Value = false;
            }
        }

        #endregion


        #region EventTimeInformation
        public override string EventTimeInformation
        {
            get
            {
                // A timestamp in the future gives negative minutes and therefore shows "just now".
                // Example: with a stamp of 23:30 yesterday and the current time 00:10, minutes is
                // 40, so the minutes branch wins over the yesterday branch.
                var minutes = (DateTime.Now - TimeStamp.Value).TotalMinutes;
                var result = "";
                if (minutes < 2)
                    result = Resources.AppResources.EnumTimeEventJustNow;
                else if (minutes < 60)
                    result = Net.Shared.Helpers.Resources.GetNumResource((int)minutes, null,
                                                         Resources.AppResources.EnumTimeEventOneMinute,
                                                         Resources.AppResources.EnumTimeEventFewMinutes,
                                                         Resources.AppResources.EnumTimeEventManyMinutes);
                else if (DateTime.Now.Date == TimeStamp.Value.Date)
                    result = Misc.TryFormat(Resources.AppResources.EnumTimeEventToday, TimeStamp.Value);
                else if (DateTime.Now.Date.AddDays(-1) == TimeStamp.Value.Date)
                    result = Misc.TryFormat(Resources.AppResources.EnumTimeEventYesterday, TimeStamp.Value);

                // Timestamps from before yesterday, or any branch whose formatting produced an
                // empty string, fall back to the general short date/time pattern.
                if (string.IsNullOrEmpty(result))
                    result = TimeStamp.Value.ToString("g");

                return result;
            }
        }

        #endregion

        /// <summary>
        /// The list is replaced with a new instance each time rather than edited in place, and a
        /// change is then raised, so bindings always receive a fresh object.
        /// </summary>
        private void UpdateCustomContextActions()
        {
            CustomContextActions = new List<KeyValuePair<string, Action>>();

            if (ShowContextActions.Value)
            {
                // The Ack entry, when present, always comes first and is followed by exactly one
                // Mask or Unmask entry.
                if (CanAck)
                    CustomContextActions.Add(new KeyValuePair<string, Action>(Resources.AppResources.ButtonAck,
                                                                                          () =>
                                                                                          {
                                                                                              // Each action hides the partial toolbar before
                                                                                              // starting its command, so the row closes at once
                                                                                              // while the request runs.
                                                                                              ActionsVisible.Value =
                                                                                                  false;
                                                                                              Ack();
                                                                                          }));
                CustomContextActions.Add(IsMasked
                                             ? new KeyValuePair<string, Action>(Resources.AppResources.ButtonUnmask,
                                                                                () =>
                                                                                {
                                                                                    ActionsVisible.Value =
                                                                                        false;
                                                                                    UnMask();
                                                                                })
                                             : new KeyValuePair<string, Action>(Resources.AppResources.ButtonMask,
                                                                                () =>
                                                                                {
                                                                                    ActionsVisible.Value =
                                                                                        false;
                                                                                    Mask();
                                                                                }));
            }
            // The change is raised even when ShowContextActions is false, so the view also picks
            // up the emptied list.
            OnPropertyChanged(nameof(CustomContextActions));
        }
    }
}
