/*
 * Builds a selectable list of event types plus a level range from AlarmRequestParameters and shows
 * them on an SvEventFilterPage. When the page disappears, it writes the user's choices back into
 * the same parameters object and raises FilterChanged. While the page is open, toggling an event
 * keeps parent and child event types consistent through
 * AlarmSupportedEventCodeHelper.EventsHierarchy. The parameters are changed in place, so any
 * holder of that instance sees the new values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.Alarming.EventArgs;
using ElvaTo.Core;
using ElvaTo.CustomControls.Filter;
using ElvaTo.Helpers;
using ElvaTo.Resources;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using Xamarin.Forms;

namespace ElvaTo.Alarming.List.Filter
{
    public class AlarmFilterer
    {
        public event EventHandler<AlarmFilterChangedArgs> FilterChanged;

        private AlarmRequestParameters _parameters;
        private SvEventFilterViewModel _viewModel;
        /// <summary>
        /// Blocks re-entry: setting Selected on related rows fires their own handlers, which would
        /// otherwise cascade back through the hierarchy.
        /// </summary>
        private bool changing = false;

        public AlarmFilterer(AlarmRequestParameters parameters)
        {
            var events = new ObservableCollection<SvEventViewModel>();

            foreach (var code in Enum.GetNames(typeof(AlarmSupportedEventCode)))
            {
                if (!Enum.TryParse(code, true, out AlarmSupportedEventCode eventCode))
                {
                    continue;
                }

                // AlarmTakenIntoAccount is labelled as maintenance mode; every other code uses its
                // enum description.
                var eventDescription = eventCode == AlarmSupportedEventCode.AlarmTakenIntoAccount
                ? AppResources.LabelMaintenanceMode
                : EnumDescriptionConverter.Instance.Convert(eventCode, typeof(string), "Description", CultureInfo.CurrentCulture).ToString();
                // A row starts selected when its name is in EventCodes. It is editable only when
                // filtering is allowed and the name is not in LockedEventCodes. For example, a
                // locked code stays fixed even with AllowFiltering true.
                var viewModel = new SvEventViewModel(
                    eventDescription,
                    ImageConfig.AlarmEventImage(eventCode),
                    parameters.EventCodes.Any(x => x == code),
                    parameters.AllowFiltering && parameters.LockedEventCodes.All(x => x != code),
                    eventCode);

                // The lambda captures this iteration's viewModel and eventCode, so each row
                // reports its own code.
                viewModel.Selected.PropertyChanged += (s, e) => Selected_PropertyChanged(viewModel, eventCode);
                events.Add(viewModel);
            }


            this._viewModel = new SvEventFilterViewModel(events, parameters.MinLevel, parameters.MaxLevel)
            {
                AllowFiltering = parameters.AllowFiltering
            };

            this._parameters = parameters;
        }

        private void Selected_PropertyChanged(
            SvEventViewModel viewModel, 
            AlarmSupportedEventCode eventCode)
        {
            if (changing)
            { 
                return;
            }

            try
            {
                changing = true;

                // Update the children if it is a parent
                if (AlarmSupportedEventCodeHelper.EventsHierarchy.TryGetValue(eventCode, out List<AlarmSupportedEventCode> children))
                {
                    // A parent toggle copies the parent's new state onto every child row present
                    // in the list.
                    foreach (var child in this._viewModel.Events.Where(e => children.Contains((AlarmSupportedEventCode)e.EventCode)))
                    {
                        child.Selected.Value = viewModel.Selected.Value;
                    }
                }
                else if (AlarmSupportedEventCodeHelper.EventsHierarchy.Values.SelectMany(x => x).Contains(eventCode))
                {
                    // Update the parents if it is a child
                    foreach (var pair in AlarmSupportedEventCodeHelper.EventsHierarchy.Where(p => p.Value.Contains(eventCode)))
                    {
                        var parent = this._viewModel.Events.FirstOrDefault(e => pair.Key == (AlarmSupportedEventCode)e.EventCode);
                        if (parent != null)
                        {
                            var childViewModels = this._viewModel.Events.Where(e => pair.Value.Contains((AlarmSupportedEventCode)e.EventCode));
                            // A parent is selected only if all of its children are. Unchecking one
                            // of three children clears the parent, and because changing is set,
                            // that does not cascade back down.
                            parent.Selected.Value = childViewModels.All(c => c.Selected.Value);
                        }
                    }
                }

            }
            finally
            {
                changing = false;
            }
        }

        public async Task Open(INavigation navigation)
        {
            var page = new SvEventFilterPage(this._viewModel);
            page.Disappearing += (sender, args) => {
                // Without filtering rights, closing the page leaves the parameters untouched and
                // raises no event.
                if (!_parameters.AllowFiltering)
                {
                    return;
                }

                _parameters.MinLevel = _viewModel.Minimum.Value;
                _parameters.MaxLevel = _viewModel.Maximum.Value;
                // Only selected rows whose EventCode is an AlarmSupportedEventCode are kept as the
                // new event set.
                _parameters.InitEventCodes(this._viewModel.Events.Where(x => x.Selected.Value).Select(x => x.EventCode).OfType<AlarmSupportedEventCode>());

                FilterChanged?.Invoke(this, new AlarmFilterChangedArgs { Parameters = _parameters });
            };

            // The method returns once the page is pushed, not when it closes; results arrive later
            // through FilterChanged.
            await navigation.PushAsync(page);
        }
    }
}
