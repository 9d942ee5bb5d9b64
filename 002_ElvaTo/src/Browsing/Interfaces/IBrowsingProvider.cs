/*
 * Contract that lists the variables and branches under a branch path for one account, as raw
 * objects or as cell view models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.Models;

namespace ElvaTo.Browsing.Interfaces
{
    public interface IBrowsingProvider
    {
        TaldaTec Account { get; }
        Task<IList<BrowsingObject>> GetVariablesAndBranches(List<string> branch);
        Task<IList<BrowsingCellViewModel>> GetVariablesAndBranchesAsViewModels(List<string> branch);
    }
}
