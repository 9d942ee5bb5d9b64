/*
 * Fetches the variables and branches under a branch path from the real-time data service for one
 * account, sorts them with branches first and then by display name, and marks each variable as
 * bookmarked or trended for that account. The constructor takes the bookmark and trend storages
 * from Kernel and creates the web client and view model factory. The view-model method calls the
 * list method and converts each result through the factory. Failures are logged, and the method
 * returns whatever list had been built so far instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Browsing.Interfaces;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.Interfaces;
using ElvaTo.WebServices.RealTimeData;
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo.Core.Const;
using ElvaTo.Models;

namespace ElvaTo.Browsing.Dependencies
{
    public class BrowsingProvider :
        IBrowsingProvider
    {
        #region Fields

        /// <summary>
        /// Built in the constructor from the account's authenticator and registry service, so every
        /// request is made as this provider's account.
        /// </summary>
        private readonly IRealTimeDataWebClient _rtdWebClient;
        private readonly IBrowsingViewModelFactory _viewModelFactory;
        private readonly IBookmarkStorage _bookmarkStorage;
        private readonly ITrendStorage _trendStorage;
        
        #endregion Fields

        #region Properties

        public TaldaTec Account { get; }

        #endregion Properties

        #region Constructors

        public BrowsingProvider(TaldaTec account)
        {
            Account = account;

            // Both storages are queried by Account.Id when favorites and trends are looked up.
            _bookmarkStorage = Kernel.Get<IBookmarkStorage>(true);
            _trendStorage = Kernel.Get<ITrendStorage>(true);

            _rtdWebClient = new RealTimeDataWebClient(account.Authenticator, account.RegistryService);
            _viewModelFactory = new BrowsingViewModelFactory();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The branch segments are joined with '/', so ["Plant","Line1"] browses "Plant/Line1"; a
        /// null list is treated as empty.
        /// </summary>
        public async Task<IList<BrowsingObject>> GetVariablesAndBranches(
            List<string> branch)
        {
            IList<BrowsingObject> allBrowsingResults = new List<BrowsingObject>();

            try
            {
                var browsingResult =
                    await _rtdWebClient.BrowseVariables(
                        string.Join("/", branch ?? Enumerable.Empty<string>()), new string[0], CancellationToken.None);

                // With no collections there is nothing to annotate, so the empty list is returned
                // without reading storage.
                if (browsingResult.VariableCollections == null)
                {
                    return allBrowsingResults;
                }

                // OrderByDescending on the bool puts branches (true) before variables, and each
                // group is then sorted by DisplayName.
                allBrowsingResults =
                    browsingResult.VariableCollections
                        .OrderByDescending(x => x.VariableType == VariableTypes.Branch)
                        .ThenBy(x => x.DisplayName)
                        .ToList();

                // An empty browse result skips both storage reads.
                if (allBrowsingResults.Count == 0)
                {
                    return allBrowsingResults;
                }

                var favorites = await _bookmarkStorage.GetFavorites(Account.Id);

                var trendedVariableNames = await _trendStorage.Get(Account.Id);

                foreach (var item in allBrowsingResults)
                {
                    // Every item, branches included, is tagged with its source account before
                    // branches are skipped for the flag lookup.
                    item.Source = Account;

                    if (item.VariableType == VariableTypes.Branch)
                    {
                        continue;
                    }

                    string variableName;

                    try
                    {
                        // Builds the dotted full name that storage matches on, dropping empty
                        // segments: Branches ["Plant","","Line1"] with VariableName "Temp" gives
                        // "Plant.Line1.Temp", and with no non-empty segments the result is just
                        // "Temp".
                        variableName =
                            $"{string.Join(".", item.Branches?.Where(y => !string.IsNullOrEmpty(y)) ?? new string[0])}{(item.Branches.Any(y => !string.IsNullOrEmpty(y)) ? "." : "")}{item.VariableName}";
                    }
                    catch
                    {
                        // An exception while building the name leaves this item's flags as they
                        // were and moves on to the next item.
                        continue;
                    }

                    try
                    {
                        // A favorite must match both the name, ignoring case, and the variable
                        // type, while a trend matches on the name alone.
                        item.Bookmarked =
                            favorites.Any(
                                x =>
                                    x.Name.Equals(variableName, StringComparison.OrdinalIgnoreCase) &&
                                    x.Type == item.VariableType);
                        item.Trended = trendedVariableNames
                            .Any(x => x.Name.Equals(variableName, StringComparison.OrdinalIgnoreCase));
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one; the method then returns the list as
                // it stands, which may be empty or only partly annotated.
                Messager.LogWarn("[REALTIMEDATA]", ex.InnerException ?? ex);
            }

            return allBrowsingResults;
        }

        public async Task<IList<BrowsingCellViewModel>> GetVariablesAndBranchesAsViewModels(List<string> branch)
        {
            // Runs the full browse and annotation, then wraps each result through the factory,
            // keeping the sorted order.
            return (await GetVariablesAndBranches(branch)).Select(x => _viewModelFactory.Create(x)).ToList();
        }
        #endregion Methods
    }
}
