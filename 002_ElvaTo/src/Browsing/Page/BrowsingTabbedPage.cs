/*
 * Builds one page per level of the variable tree: a tabbed page that holds the browsing list and,
 * when the server has one, a visual tab for the same branch. The view model raises
 * NavigationRequest for branch cells and OpenDetailsRequest for variable cells. This page answers
 * the first by pushing a new tabbed page one level deeper. It answers the second by pushing a
 * details page. New pages are pushed first and then initialized, so they show while they load.
 * InitializeAsync decides whether the visual tab appears and then fills the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Browsing.Dependencies;
using ElvaTo.Browsing.EventArgs;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.Core.Const;
using ElvaTo.CustomControls;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.VariableDetails.Page;
using ElvaTo.VariableDetails.ViewModel;
using Xamarin.Forms;

namespace ElvaTo.Browsing.Page
{
    public class BrowsingTabbedPage : RootTabbedPage
    {
        #region Fields

        private TaldaTec _account;

        #endregion

        #region Properties

        public BrowsingVisualPage VisualPage;
        public BrowsingPage BrowsingPage;

        public BrowsingListViewModel ViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Root constructor: empty branch and label lists, a new provider for the account, and the
        /// list fill started without awaiting it.
        /// </summary>
        public BrowsingTabbedPage(TaldaTec account) : 
            this(account, new BrowsingListViewModel(new List<string>(), new List<string>(), new BrowsingProvider(account)))
        {
            this.ViewModel.FillBranch().SilentRun();
        }
        
        public BrowsingTabbedPage(TaldaTec account, BrowsingListViewModel viewModel)
        {
            // Tabs stay hidden until InitializeAsync finds a visual source for this branch.
            HideTabs = true;
            _account = account;
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            Title = AppResources.TitleBrowsing;

            BrowsingPage = new BrowsingPage(viewModel);
            Children.Add(BrowsingPage);

            // Created here but added as a tab only if InitBranchMimic reports a source.
            VisualPage = new BrowsingVisualPage(_account);

            // The handler reads this page's current Branch and BranchLabels, which Navigate copies
            // before extending.
            ViewModel.NavigationRequest += async (sender, eventArgs) =>
            {
                await Navigate(ViewModel.Branch, ViewModel.BranchLabels, eventArgs.VariableType, eventArgs.Destination, eventArgs.DestinationLabel);
            };
            
            ViewModel.OpenDetailsRequest += async (sender, eventArgs) =>
            {
                await OpenVariableDetails(eventArgs.Account, eventArgs.VariableType, eventArgs.Identifier);
            };
        }

        /// <summary>
        /// Order matters: the visual check runs first and the list fill runs after, so the tab bar
        /// is settled before the cells arrive.
        /// </summary>
        public async Task InitializeAsync()
        {
            var isVisualAvailable = await VisualPage.InitBranchMimic(ViewModel.Branch);

            //In case the user has navigated away
            //And we've been disposed
            if (disposed) return;
            
            // A visual source exists, so the tab bar is shown and the visual page becomes the
            // second tab.
            if (isVisualAvailable)
            {
                HideTabs = false;
                Children.Add(VisualPage);
            }
            
            await ViewModel.FillBranch();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only branch cells lead here. Example: branch ["Plant"], parameter "Pump" gives a child
        /// view model with branch ["Plant","Pump"], and the parent's lists stay unchanged.
        /// </summary>
        private async Task Navigate(IEnumerable<string> branch, IEnumerable<string> branchLabels, VariableTypes type, string parameter, string label)
        {
            try
            {
                if (type != VariableTypes.Branch)
                {
                    return;
                }

                // ToList copies the lists so the Add calls below do not change this page's Branch
                // or BranchLabels; the provider is shared.
                var viewModel = new BrowsingListViewModel(branch.ToList(), branchLabels.ToList(), ViewModel.Provider);
                viewModel.Branch.Add(parameter);
                viewModel.BranchLabels.Add(label);

                var page = new BrowsingTabbedPage(_account, viewModel);
                await Navigation.PushAsync(page);
                await page.InitializeAsync();
            }
            catch (Exception exception)
            {
                Messager.Error(exception);
            }
        }

        /// <summary>
        /// The reverse check of Navigate: branch cells are ignored and any other variable type
        /// opens a details page built from a new provider and view model.
        /// </summary>
        private async Task OpenVariableDetails(TaldaTec account, VariableTypes type, string identifier)
        {
            try
            {
                if (type == VariableTypes.Branch)
                {
                    return;
                }

                var dependency = new VariableDetailsProvider(account, identifier, type);
                var viewModel = new VariableViewModel(dependency);

                var page = new VariableDetailsPage(viewModel);
                await Navigation.PushAsync(page);
                await page.InitializeAsync();
            }
            catch (Exception exception)
            {
                Messager.Error(exception);
            }
        }

        /// <summary>
        /// Same rule as BrowsingPage: a back press while selecting only leaves selection mode.
        /// </summary>
        public override bool CancelBackButton()
        {
            if (ViewModel != null && ViewModel.SelectionMode.Value)
            {
                ViewModel.ExitSelectionMode();
                return true;
            }

            return false;
        }

        #endregion
    }

}
