/*
 * View model for one row of the browsing tree, wrapping a browsing object and exposing bookmark
 * and trend toggles plus icon paths chosen from its variable type. The constructor seeds
 * Bookmarked and Trended from the model and subscribes to their changes. The tap commands flip
 * those values, and the handlers relay each change through BookmarkedChanged and TrendedChanged
 * and post the dependent image and colour properties so bindings re-read them. Branch rows cannot
 * be selected or bookmarked, and only register rows can be trended.
 */
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using ElvaTo.ViewModels.Cells;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Browsing.ViewModel
{
    public class BrowsingCellViewModel : ListViewCellBaseViewModel, IBrowsingCellViewModel
    {
        public ValueProperty<bool> Trended { get; set; }

        public event EventHandler<bool> BookmarkedChanged;

        public ValueProperty<bool> Bookmarked { get; set; }

        public event EventHandler<bool> TrendedChanged;

        public BrowsingObject Model { get; }

        public ValueProperty<bool> IsRegister { get; set; }

        public ICommand BookmarkTapped { get; set; }

        public ICommand TrendTapped { get; set; }

        public VariableTypes VariableType => Model.VariableType;

        /// <summary>
        /// Selection is off only for branch rows.
        /// </summary>
        public override bool SelectionEnabled => VariableType != VariableTypes.Branch;

        public BrowsingCellViewModel(string variableName, BrowsingObject model) : base(variableName, model.Source)
        {
            Model = model;
            Bookmarked = new ValueProperty<bool>(model.Bookmarked);
            Bookmarked.PropertyChanged += Bookmarked_PropertyChanged;
            Trended = new ValueProperty<bool>(model.Trended);
            Trended.PropertyChanged += Trended_PropertyChanged;
            // True only for register variables when the configured client display name equals the
            // fixed string; evaluated once here, so a later configuration change does not update
            // it.
            IsRegister = new ValueProperty<bool>(model.VariableType == VariableTypes.Register && AppConfiguration.Config.ClientDisplayName == "TouchVue");

            // Tapping the bookmark on a branch row does nothing; on any other row it flips
            // Bookmarked, and the PropertyChanged subscription above carries the change on.
            BookmarkTapped = new Command(() =>
            {
                if (VariableType == VariableTypes.Branch)
                    return;

                Bookmarked.Value = !Bookmarked.Value;
            });
            // Trend toggling is limited to register rows; other types ignore the tap.
            TrendTapped = new Command(() =>
            {
                if (VariableType != VariableTypes.Register)
                    return;

                Trended.Value = !Trended.Value;
            });
        }

        void Trended_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TrendedChanged?.Invoke(this, Trended.Value);
            PostPropertyChanged(nameof(TrendedPathLocal));
        }

        void Bookmarked_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes the current value to BookmarkedChanged subscribers, then posts the path and
            // colour names so bindings re-read them.
            BookmarkedChanged?.Invoke(this, Bookmarked.Value);
            PostPropertyChanged(nameof(BookmarkedPath));
            PostPropertyChanged(nameof(BookmarkColor));
        }

        public string TrendedPathLocal => "ToolbarTrend.png";

        public string BookmarkedPath => VariableType == VariableTypes.Branch ? "ElvaTo.Resources.ContextActionArrow.png"
                                                                             : "ElvaTo.Resources.FavoriteEmpty.png";

        public string BookmarkedPathLocal => VariableType == VariableTypes.Branch ? "ContextActionArrow.png"
                                                                                  : "Favorite.png";

        /// <summary>
        /// The colour comes from the current Bookmarked value, and it is posted together with
        /// BookmarkedPath on change, so the UI re-reads this property.
        /// </summary>
        public Color BookmarkColor => Color.FromHex(Bookmarked.Value ? AppHexColors.Theme30 : AppHexColors.LightGrey08);

        public string GetBranch()
        {
            return Model.VariableName;
        }

        public string GetBranchLabel()
        {
            return Model.DisplayName;
        }

        public string GetRootBranch()
        {
            // Joins the model's branches behind a leading slash, e.g. ["Plant", "Line1"] gives
            // "/Plant/Line1"; a null model or branch list falls back to an empty array and yields
            // "/".
            return "/" + string.Join("/", Model?.Branches?.Select(x => x) ?? new string[] { });
        }

        public override string ImagePath
        {
            get
            {
                // Bit, register, text and alarm rows pick a light or dark icon from the current
                // theme each time this is read; branch rows use one icon for both themes, and any
                // other type gets the default image.
                switch (VariableType)
                {
                    case VariableTypes.Bit:
                        return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Bit.png" : "ElvaTo.Resources.Variable_Bit_dark.png";

                    case VariableTypes.Register:
                        return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Register.png" : "ElvaTo.Resources.Variable_Register_dark.png";

                    case VariableTypes.Text:
                        return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Text.png" : "ElvaTo.Resources.Variable_Text_dark.png";

                    case VariableTypes.Alarm:
                        return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Alarm.png" : "ElvaTo.Resources.Variable_Alarm_dark.png";

                    case VariableTypes.Branch:
                        return "ElvaTo.Resources.Variable_Branch.png";

                    default:
                        return ImageConfig.DefaultImage;
                }
            }
        }
    }
}
