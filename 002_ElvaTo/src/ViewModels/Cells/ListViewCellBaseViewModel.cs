/*
 * View model for one list cell: it holds observable display values, copies Title and Value into
 * the preview fields, and turns tap, long-press and selection changes into events and property
 * notifications. The constructor creates every ValueProperty and subscribes four handlers, which
 * Dispose removes again. A tap either toggles selection or raises Tapped. A long press switches
 * the cell into tap-to-select mode. EventTimeInformation turns TimeStamp into a relative text
 * using localized resources.
 */
using System;
using System.Collections.Generic;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Net.Shared.Property;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.ViewModels.Cells
{
    public class ListViewCellBaseViewModel : Net.Shared.Property.NotifyProperty, IListViewCellViewModel, IDisposable
    {
        public event EventHandler Tapped;
        /// <summary>
        /// Carries the new Selected value. It is raised after the background, selection image and
        /// icon notifications.
        /// </summary>
        public event EventHandler<bool> ItemSelectionStatusChanged;

        public ValueProperty<bool> SelectionOnTap
        {
            get;
            set;
        }

        public ValueProperty<bool> ActionsVisible
        {
            get;
            set;
        }

        public string Identifier
        {
            get;
            set;
        }

        public ValueProperty<bool> Loading
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the constructor and may be null, in which case ServerAlias is null too.
        /// </summary>
        public ElvaTo.Models.TaldaTec Source
        {
            get;
            private set;
        }

        public string ServerAlias
        {
            get
            {
                return Source?.Alias;
            }
        }


        public ValueProperty<DateTime> TimeStamp
        {
            get;
            set;
        }

        public ValueProperty<string> UserName
        {
            get;
            set;
        }

        public ValueProperty<string> Title
        {
            get;
            set;
        }

        public ValueProperty<string> GeneralProperties
        {
            get;
            set;
        }

        public ValueProperty<string> Value
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor leaves this null until a caller assigns a list.
        /// </summary>
        public List<KeyValuePair<string, System.Action>> CustomContextActions { get; set; }

        public ValueProperty<bool> Selected
        {
            get;
            set;
        }

        /// <summary>
        /// variableName seeds both Title and PreviewText. Value starts as "?" while PreviewValue
        /// starts empty, because the handler that copies Value into PreviewValue is subscribed only
        /// after the initial values are set.
        /// </summary>
        public ListViewCellBaseViewModel(string variableName, Models.TaldaTec source)
        {
            ShowContextActions = new ValueProperty<bool>(false);
            ActionsVisible = new ValueProperty<bool>(false);
            PreviewText = new ValueProperty<string>(variableName);
            PreviewValue = new ValueProperty<string>();
            SelectionOnTap = new ValueProperty<bool>(false);
            UserName = new ValueProperty<string>();
            Title = new ValueProperty<string>(variableName);
            GeneralProperties = new ValueProperty<string>();
            TimeStamp = new ValueProperty<DateTime>();
            Value = new ValueProperty<string>("?");
            Selected = new ValueProperty<bool>(false);
            Loading = new ValueProperty<bool>(false);
            Source = source;
            // Each of these four subscriptions is removed in Dispose. They can only be attached
            // after the properties above exist.
            Selected.PropertyChanged += Selected_PropertyChanged;
            TimeStamp.PropertyChanged += TimeStamp_PropertyChanged;
            Title.PropertyChanged += Title_PropertyChanged;
            Value.PropertyChanged += Value_PropertyChanged;
            ReverseCommand = new Command(ReverseSelected);
        }

        public virtual void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.PreviewValue.Value = Value.Value;
        }

        public virtual void Title_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.PreviewText.Value = Title.Value;
        }

        public virtual string EventTimeInformation
        {
            get
            {
                // Minutes elapsed as a double. For example, 1.5 gives the just-now text, and so
                // does a future TimeStamp, since its span is negative.
                var timespan = (DateTime.Now - TimeStamp.Value).TotalMinutes;
                if (timespan < 2)
                {
                    return global::ElvaTo.Resources.AppResources.EnumTimeEventJustNow;
                }

                if (timespan < 60)
                {
                    // The count is truncated to int, so 59.9 minutes is passed as 59. The three
                    // strings are the one, few and many minute forms.
                    return Net.Shared.Helpers.Resources.GetNumResource(
                        (int)timespan,
                        null,
                        global::ElvaTo.Resources.AppResources.EnumTimeEventOneMinute,
                        global::ElvaTo.Resources.AppResources.EnumTimeEventFewMinutes,
                        global::ElvaTo.Resources.AppResources.EnumTimeEventManyMinutes);
                }

                // Reached only at 60 minutes or more. A TimeStamp from earlier on the same
                // calendar date is formatted into the today text.
                if (DateTime.Now.Date == TimeStamp.Value.Date)
                {
                    return Net.Shared.Helpers.Misc.TryFormat(global::ElvaTo.Resources.AppResources.EnumTimeEventToday, TimeStamp.Value);
                }

                // Compares calendar dates, so 23:50 yesterday still counts as yesterday at 00:30
                // today, once the 60-minute check has passed.
                if (DateTime.Now.Date.AddDays(-1).Date == TimeStamp.Value.Date)
                {
                    return Net.Shared.Helpers.Misc.TryFormat(global::ElvaTo.Resources.AppResources.EnumTimeEventYesterday, TimeStamp.Value);
                }

                // Anything older falls back to the default DateTime text.
                return TimeStamp.Value.ToString();
            }
        }

        public ValueProperty<String> PreviewText { get; set; }
        public ValueProperty<String> PreviewValue { get; set; }

        private void TimeStamp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // EventTimeInformation is computed, so bindings learn of a change only here. It is not
            // refreshed as time passes on its own.
            OnPropertyChanged(nameof(EventTimeInformation));
        }

        private void Selected_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ListItemBackground));
            OnPropertyChanged(nameof(SelectionImagePath));
            // Named by string so the virtual ImagePath that subclasses override is refreshed too.
            OnPropertyChanged("ImagePath");
            ItemSelectionStatusChanged?.Invoke(this, Selected.Value);
        }

        /// <summary>
        /// Does nothing when SelectionEnabled is false, so OnTapped and OnLongPress cannot change
        /// Selected for such cells. Flipping Selected fires Selected_PropertyChanged.
        /// </summary>
        public virtual void ReverseSelected()
        {
            if (SelectionEnabled == false)
            {
                return;
            }

            Selected.Value = !Selected.Value;
        }

        /// <summary>
        /// Toggles selection only when tap-to-select mode is on and selection is enabled. Otherwise
        /// listeners get Tapped.
        /// </summary>
        public virtual void OnTapped(object sender, EventArgs e)
        {
            if (SelectionOnTap.Value && SelectionEnabled)
            {
                ReverseSelected();
            }
            else
            {
                Tapped?.Invoke(this, EventArgs.Empty);
            }
        }

        public void OnSwiped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Raises Tapped without checking SelectionOnTap or SelectionEnabled.
        /// </summary>
        public void TappedEvent()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnLongPress(object sender, EventArgs e)
        {
            if (SelectionEnabled == false)
            {
                return;
            }
            // SelectionOnTap stays true after this, so later taps toggle selection instead of
            // raising Tapped. Nothing in this class sets it back to false.
            SelectionOnTap.Value = true;
            ReverseSelected();
        }

        public ValueProperty<bool> ShowContextActions { get; private set; }
        public Command ReverseCommand { get; set; }

        public string ContextActionArrow
        {
            get
            {
                return "ElvaTo.Resources.ContextActionArrow.png";
            }
        }


        /// <summary>
        /// Detaches only the handlers attached in the constructor. The Tapped and
        /// ItemSelectionStatusChanged subscribers are left in place.
        /// </summary>
        public virtual void Dispose()
        {
            Selected.PropertyChanged -= Selected_PropertyChanged;
            TimeStamp.PropertyChanged -= TimeStamp_PropertyChanged;
            Title.PropertyChanged -= Title_PropertyChanged;
            Value.PropertyChanged -= Value_PropertyChanged;
        }

        /// <summary>
        /// The cell's icon; each kind of cell gives its own.
        /// </summary>
        public virtual string ImagePath => null;

        public ImageSource SelectionImagePath
        {
            get
            {
                // Builds a new ImageSource from an embedded resource on each read, choosing the
                // image by Selected.
                return global::ElvaTo.Helpers.ImageHelper.FromEmbeddedResource(Selected.Value ? "ElvaTo.Resources.Selected.png" : "ElvaTo.Resources.Unselected.png", null);
            }
        }

        public virtual Xamarin.Forms.Color ListItemBackground
        {
            get
            {
                // Reads the colour from the application's resource dictionary on each access, so
                // both keys must be defined there.
                return !Selected.Value ? (Xamarin.Forms.Color)Application.Current.Resources["DefaultListItemBackground"] : (Xamarin.Forms.Color)Application.Current.Resources["SelectedListItemBackground"];
            }
        }

        /// <summary>
        /// True unless a subclass overrides it. When false, ReverseSelected, OnTapped and
        /// OnLongPress never change Selected.
        /// </summary>
        public virtual bool SelectionEnabled
        {
            get;
        } = true;
    }
}
