/*
 * Turns one log entry into the cell view model a log list shows.
 */
using ElvaTo.Logging.ViewModel;
using ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.Interfaces
{
    public interface ILogListViewModelFactory
    {
        LogListCellViewModel Create(LogValue log);
    }
}
