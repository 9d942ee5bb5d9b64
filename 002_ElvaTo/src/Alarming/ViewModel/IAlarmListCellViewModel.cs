using ElvaTo.ViewModels.Cells;

namespace ElvaTo.Alarming.ViewModel
{
    /// <summary>
    /// A row of an alarm list.
    /// </summary>
    public interface IAlarmListCellViewModel : IListViewCellViewModel
    {
    }
}
