/*
 * Builds a variable's detail screen from its view model. The constructor binds the view model and,
 * except on tablets, adds an edit toolbar button. InitializeAsync awaits the view model's own
 * setup, then replaces every child of detailsLayout with titled tiles for general properties,
 * details, a visual branch view and, for registers, a trend. Each tile is sized to
 * VariableDetailsFrame, and the frame's SizeChanged handler keeps the tiles matched to it.
 * Orientation changes move the header and details frames within the grid. Dispose empties the
 * layout, disposes the view model and clears BindingContext, after which InitializeAsync returns
 * false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo;
using ElvaTo.VariableDetails.View;
using ElvaTo.Interfaces;
using ElvaTo.VariableDetails.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Net.Shared.Helpers;
using static Xamarin.Essentials.Permissions;
using System.Collections.Generic;
using ElvaTo.Trend;
using ElvaTo.Trend.Page;
using ElvaTo.Core.Const;
using ElvaTo.Resources;
using ElvaTo.Helpers;

namespace ElvaTo.VariableDetails.Page
{
    public partial class VariableDetailsPage : CustomControls.KeyboardPage, IDisposable
    {
        /// <summary>
        /// Last allocated size. Both start at 0, so OnSizeAllocated treats the state before the
        /// first allocation as not landscape.
        /// </summary>
        double _width;
        double _height;

        public IVariableViewModel ViewModel => BindingContext as IVariableViewModel;

        public VariableDetailsPage (IVariableViewModel viewModel)
		{
			InitializeComponent ();
            BindingContext = viewModel;
            if (Device.Idiom != TargetIdiom.Tablet)
                ToolbarItems.Add(new ToolbarItem
                {
                    Command = viewModel.EditCommand,
                    Order = ToolbarItemOrder.Primary
                }
                .SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty, "EditValue.png", "EditValue_dark.png")
                );
        }

        TitledView CreateTitledView(string title, Xamarin.Forms.View content)
        { 
            // Takes the frame's size at creation time; later frame resizes reach the tile through
            // VariableDetailsFrame_SizeChanged.
            TitledView titled = new TitledView()
            {
                WidthRequest = VariableDetailsFrame.Width,
                HeightRequest = VariableDetailsFrame.Height
            };
            titled.Init(title, content);
            return titled;
        }

        public async Task<bool> InitializeAsync()
        {
            if (ViewModel == null)
                return false;

            // The view model sets itself up before any tile is built, because the tiles read its
            // Provider and its sub view models.
            await ViewModel.InitializeAsync(Navigation);
            
            VisualVariableView visualView = null;

            if (ViewModel?.Provider != null)
            {
                visualView = new VisualVariableView(ViewModel.Provider.Account.Authenticator, ViewModel.Provider.Account.RegistryService);
                
                // A branch that fails to load gives no visual tile. The view is disposed here
                // because it never enters the layout, so CleanupViews would not reach it.
                if (!await visualView.LoadBranch(ViewModel.Provider.VariableName, ViewModel.Provider.Account.LifeToken))
                {
                    visualView.Dispose();
                    visualView = null;
                }
            }

            // Clears and disposes the previous tiles, so calling InitializeAsync again replaces
            // them rather than appending.
            CleanupViews();

            if (ViewModel == null)
                return false;

            if (ViewModel?.GeneralViewModel != null)
                detailsLayout.Children.Add(this.CreateTitledView(AppResources.TitleGeneral, new ElvaTo.VariableDetails.View.PropertyList.VariablePropertiesListView(ViewModel.GeneralViewModel)));

            if (ViewModel?.DetailedViewModel != null)
                detailsLayout.Children.Add(this.CreateTitledView(AppResources.TitleDetails, new ElvaTo.VariableDetails.View.PropertyList.VariablePropertiesListView(ViewModel.DetailedViewModel)));
            
            if (visualView != null)
                detailsLayout.Children.Add(this.CreateTitledView(AppResources.TitleVisual, visualView));

            // Only register variables get a trend tile. Tiles are added in the order general,
            // details, visual, trend, each only when its source exists.
            if (ViewModel?.Provider != null && ViewModel.Provider.VariableType == VariableTypes.Register)
            {
                TrendPlotModel plotModel = new TrendPlotModel(true);
                plotModel.Initialize(ViewModel.Provider.Account, new List<string>() { ViewModel.Provider.VariableName });

                TrendContentView trendView = new TrendContentView(plotModel);
                TitledView titleView = this.CreateTitledView(AppResources.TitleTrend, trendView);
                titleView.CanExpand = true;
                // Expanding the trend tile opens a full trend page with a fresh plot model of its
                // own instead of reusing the tile's model. If building or pushing the page throws,
                // the page is disposed and the error is reported through ex.Error.
                titleView.Expanded += async (a, b) =>
                {
                    TrendContentPage trendPage = null;

                    try
                    {
                        TrendPlotModel model = new TrendPlotModel(true);
                        model.Initialize(ViewModel.Provider.Account, new List<string>() { ViewModel.Provider.VariableName });
                        trendPage = new TrendContentPage(model);
                        await Navigation.PushAsync(trendPage);
                    }
                    catch (Exception ex)
                    {
                        trendPage?.Dispose();
                        ex.Error();
                    }
                };
                detailsLayout.Children.Add(titleView);
            }
             
            return true;
        }

        void CleanupViews()
        {
            // Copy the disposable children into a list first, so they are removed from the layout
            // before they are disposed and the loop does not walk a collection that Clear is
            // emptying.
            var toDispose = detailsLayout.Children.OfType<IDisposable>().ToList();
            detailsLayout.Children.Clear();
            
            foreach (var item in toDispose)
                item.Dispose();
        }

        #region Handling layouts

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Rearranges only when landscape-ness changes. With a stored size of 400x800, a new
            // 800x400 compares true with false and flips, while 500x900 does not flip.
            bool flip = (_width > _height) != (width > height);
            _width = width;
            _height = height;
            if (flip)
                ArrangeViews();
        }

        public override void Dispose()
        {
            // The tiles are disposed first, then the view model. Setting BindingContext to null
            // makes ViewModel return null.
            CleanupViews();

            (BindingContext as IDisposable)?.Dispose();
            BindingContext = null;
        }


        /// <summary>
        /// Appearing and disappearing are passed on to the view model when it implements
        /// IDisappearable.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IDisappearable)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as IDisappearable)?.OnDisappearing();
        }
        #endregion

        void ArrangeViews()
        {
            // Posted to the main thread because it changes grid attached properties. The null
            // check skips the move while the XAML frames are not there.
            AsyncHelper.PostInMainThread( () =>
            {
                if (VariableHeaderFrame == null || VariableDetailsFrame == null || VariableCommandFrame == null)
                    return;
                // A square counts as portrait. Portrait puts the header in row 0 and spans both
                // frames across two columns; landscape puts the header in row 1 and the details in
                // column 1, each spanning one column.
                bool portrait = _height >= _width;
                Grid.SetRow(VariableHeaderFrame, portrait ? 0 : 1);
                Grid.SetColumnSpan(VariableHeaderFrame, portrait ? 2 : 1);
                Grid.SetColumn(VariableDetailsFrame, portrait ? 0 : 1);
                Grid.SetColumnSpan(VariableDetailsFrame, portrait ? 2 : 1);
            });
        }

        private void VariableDetailsFrame_SizeChanged(object sender, EventArgs e)
        {
            // Keeps every tile the same size as the frame.
            foreach (var item in detailsLayout.Children)
            {
                var element = item as VisualElement;
                element.WidthRequest = VariableDetailsFrame.Width;
                element.HeightRequest = VariableDetailsFrame.Height;
            }
        }
    }
}
