/*
 * Contract for a browsing list cell: a variable type, bookmark and trend flags as observable
 * values, and a command for tapping each.
 */
using Net.Shared.Property;
using ElvaTo.Core.Const;
using ElvaTo.ViewModels.Cells;
using System.Windows.Input;

namespace ElvaTo.Browsing.ViewModel
{
    public interface IBrowsingCellViewModel : IListViewCellViewModel
    {
        ICommand BookmarkTapped { get; set; }
        ICommand TrendTapped { get; set; }

        VariableTypes VariableType { get; }

        ValueProperty<bool> Bookmarked { get; }
        ValueProperty<bool> Trended { get; }
    }
}
