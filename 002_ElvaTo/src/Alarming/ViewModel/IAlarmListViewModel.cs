/*
 * View model contract for a list of alarm cells, with a settable title and an initialization that
 * takes navigation.
 */
using ElvaTo.Alarming.List.ViewModel;
using ElvaTo.ViewModels.Lists;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTo.Alarming.ViewModel
{
    public interface IAlarmListViewModel : IListViewBaseViewModel<AlarmListCellViewModel>
    {
        string Title { get; set; }
        Task<bool> InitializeAsync(INavigation navigation);
    }
}
