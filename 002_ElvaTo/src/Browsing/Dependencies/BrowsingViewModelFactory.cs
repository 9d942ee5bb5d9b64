/*
 * Turns a browsed object into a cell view model labelled with its display name, whose Identifier
 * is the variable's dotted full path.
 */
using System.Linq;
using ElvaTo.Browsing.Interfaces;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.Browsing.Dependencies
{
    public class BrowsingViewModelFactory : 
        IBrowsingViewModelFactory
    {
        #region Methods

        public BrowsingCellViewModel Create(BrowsingObject model)
        {
            // Each non-empty segment gets a trailing dot, so ["A","","B"] with VariableName "X"
            // yields "A.B.X".
            var identifier = model.Branches.ToList().Where(str => !string.IsNullOrEmpty(str))
                .Aggregate("", (current, str) => current + str + ".");

            identifier += model.VariableName;

            var vm = new BrowsingCellViewModel(model.DisplayName, model)
            {
                Identifier = identifier
            };

            return vm;
        }

        #endregion Methods
    }
}
