/*
 * Contract that turns one browsing object into its cell view model.
 */
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo.Browsing.ViewModel;

namespace ElvaTo.Browsing.Interfaces
{
    public interface IBrowsingViewModelFactory
    {
        BrowsingCellViewModel Create(BrowsingObject model);
    }
}
