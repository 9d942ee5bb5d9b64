/*
 * Holds the state of one watch-list row: its identifier, variable type, whether the variable is
 * unknown, and the age text for its last timestamp. The row does not change its list directly. Its
 * commands broadcast "Show" or "Remove" through MessagingCenter with the cell as sender. The list
 * view model that holds the cell handles "Remove", and the collection view model handles "Show" by
 * opening the details page. Opacity is a cached value recomputed whenever UnknownVariable changes.
 */
using Net.Shared.Property;
using System;
using Xamarin.Forms;
using ElvaTo.Core;
using ElvaTo.Resources;
using ElvaTo.ViewModels.Cells;
using ElvaTo.Models;
using Net.Shared.Helpers;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.VariableDetails.Page;
using ElvaTo.VariableDetails.ViewModel;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.WatchList.ViewModel
{
    public class WatchListCellViewModel : ListViewCellBaseViewModel
    {
        public ValueProperty<bool> BookmarkIconVisible { get; set; }

        public override string EventTimeInformation
        {
            get
            {
                // The age is measured in minutes. A timestamp in the future gives a negative age,
                // which falls into the "just now" branch. For example, 30 minutes gives the
                // pluralised minutes text. 90 minutes earlier on the same day gives the "today"
                // text. Three days earlier matches no branch.
                var time = ((DateTime.Now - TimeStamp.Value).TotalMinutes);
                string timeInformation = "";
                if (time < 2) timeInformation = AppResources.EnumTimeEventJustNow;
                else if (time < 60) timeInformation = Net.Shared.Helpers.Resources.GetNumResource((int)time, null, AppResources.EnumTimeEventOneMinute, AppResources.EnumTimeEventFewMinutes, AppResources.EnumTimeEventManyMinutes);
                else if (DateTime.Now.Date == TimeStamp.Value.Date) timeInformation = AppResources.EnumTimeEventToday.TryFormat(TimeStamp.Value);
                else if (DateTime.Now.Date.AddDays(-1).Date == TimeStamp.Value.Date) timeInformation = AppResources.EnumTimeEventYesterday.TryFormat(TimeStamp.Value);
                // This is the fallback when no branch matched, or when the chosen resource
                // produced an empty string: the timestamp is shown in the general short date-time
                // format.
                if (string.IsNullOrEmpty(timeInformation)) timeInformation = TimeStamp.Value.ToString("g");
                return timeInformation;
            }
        }

        public WatchListCellViewModel(string variableName, Core.Const.VariableTypes type, TaldaTec source, bool unknownVariable) : base(variableName, source)
        {
            Identifier = variableName;
            // The bookmark icon is shown only when the configured client ID equals this exact
            // string. Equals is an ordinal, case-sensitive comparison.
            BookmarkIconVisible = new ValueProperty<bool>(AppConfiguration.Config.ClientID.Equals("TouchVue"));
            VariableType = type;
            ValueUpdated = new ValueProperty<bool>(false);
            UnknownVariable = new ValueProperty<bool>(unknownVariable);
            // An unknown variable is drawn at 0.2 opacity and a known one at 1.0. DependsOn makes
            // the cached value refresh when UnknownVariable changes.
            CellOpacity = new Cached<double>(() => UnknownVariable.Value ? 0.2 : 1.0)
                .DependsOn(UnknownVariable);

            // Tapping an unknown variable asks for confirmation and then sends "Remove". Tapping a
            // known variable sends "Show". Both messages carry this cell, so handlers can find it
            // by reference.
            TappedCommand = new Command(async () => {
                if (UnknownVariable.Value)
                {
                    if (await Messager.Question(AppResources.QuestionDeleteFromWatchlist))
                    {
                        MessagingCenter.Send(this, "Remove");
                    }
                }
                else
                {
                    MessagingCenter.Send(this, "Show");
                }
            });

            LongPressCommand = new Command(() =>
            {
                // A long press toggles selection only when selection is enabled on this cell.
                // Otherwise it does nothing.
                if (!SelectionEnabled) return;
                Selected.Value = !Selected.Value;
            });

            // Unlike the tap on an unknown variable, this removal is sent without asking the user
            // first.
            RemoveCommand = new Command(() =>
            {
                MessagingCenter.Send(this, "Remove");
            });
        }

        public override string ImagePath
        {
            get
            {
                return ImageConfig.VariableImage(VariableType);
            }
        }

        public ValueProperty<bool> UnknownVariable { get; set; }
        public Cached<double> CellOpacity { get; private set; }

        public Command TappedCommand { get; set; }
        public Command LongPressCommand { get; set; }
        public Command RemoveCommand { get; set; }

        public ValueProperty<bool> ValueUpdated { get; set; }

        public Core.Const.VariableTypes VariableType { get; private set; }
    }
}
