/*
 * Arranges a maintenance dashboard page whose outer grid holds a trend tile, an alarms area and a
 * grid of action tiles, and rearranges them whenever the page is resized or the view model's
 * Connected or AnyTrends values change. CheckLayout picks Landscape when the page is wider than
 * tall and Portrait otherwise. Both rebuild the outer grid's rows and columns and refill the
 * action grid with one freshly created tile per item. The _init flag keeps one rebuild from
 * starting while another is running. Appearing, disappearing and disposal are passed on to the
 * view model and to the embedded trend view.
 */
using System;
using ElvaTo.CustomControls;
using Xamarin.Forms;
using System.Collections.ObjectModel;

using ElvaTo.Trend.Page;

namespace ElvaTo.MaintenanceBoard
{
    public partial class MaintenanceDashboardPage : RootPage
    {
        /// <summary>
        /// Null when the binding context is not a MaintenanceDashboardViewModel, so layout code
        /// reading Context.AnyTrends then throws and the exception is discarded by the catch.
        /// </summary>
        private MaintenanceDashboardViewModel Context {
            get { return BindingContext as MaintenanceDashboardViewModel;}
        }

        /// <summary>
        /// True only while Landscape or Portrait is rebuilding, so calls triggered during that
        /// rebuild return at once instead of nesting.
        /// </summary>
        private bool _init;
        /// <summary>
        /// Refers to the view model's own collection, so each rebuild sees the items that are
        /// current at that moment.
        /// </summary>
        private ObservableCollection<MaintenanceDashboardTileViewModel> Items {get;set;}

        public MaintenanceDashboardPage (MaintenanceDashboardViewModel viewModel)
        {
            InitializeComponent ();

            BindingContext = viewModel;

            Items = viewModel.ItemCollection;

            // The trend view is stored as the element's Content, and the lifecycle and Dispose
            // methods cast Content back to TrendContentView to reach it.
            TrendContentView.Content = new TrendContentView(viewModel.TrendModel);

            // A change in connection state or trend availability re-runs the layout, so the trend
            // tile is shown or hidden without waiting for a resize.
            viewModel.Connected.PropertyChanged += (sender, args) => {
              CheckLayout();
            };

            viewModel.AnyTrends.PropertyChanged += (sender, args) => {
              CheckLayout();
            };    

        }

        protected override void OnSizeAllocated (double width, double height)
        {
            base.OnSizeAllocated (width, height);

            // Runs after the base allocation so Width and Height already hold the new size when
            // the orientation is chosen.
            CheckLayout();
        }

        /// <summary>
        /// A square page counts as portrait, because only Width strictly greater than Height
        /// selects landscape.
        /// </summary>
        private void CheckLayout () {

             // portrait or landscape
            if (Width > Height) Landscape();
            else Portrait(); 

        }            

        private void Landscape () {

          // ignore reactive calls when re-positioning
          if (_init) return;

          try {
            // Set before any grid change, and cleared in finally even if an exception is
            // discarded, so later calls are not blocked for good.
            _init = true;

              // reset rows and cols previous setting
              Grid.SetRow(TrendTile, 0);
              Grid.SetRow(Alarms,0);
              Grid.SetRow(ActionsGrid, 0);

              Grid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = GridLength.Star }
              };

              // Without trends the trend tile is hidden but still placed in column 0, the same
              // column as Alarms, so only Alarms shows there.
              if (Context.AnyTrends.Value) {

                TrendTile.IsVisible = true;

                Grid.ColumnDefinitions = new ColumnDefinitionCollection {
                  new ColumnDefinition { Width = GridLength.Star },
                  new ColumnDefinition { Width = GridLength.Star },
                  new ColumnDefinition { Width = GridLength.Auto }
                };

                Grid.SetColumn(TrendTile, 0);
                Grid.SetColumn(Alarms, 1);
                Grid.SetColumn(ActionsGrid, 2);

              } else {

                TrendTile.IsVisible = false;
                Grid.ColumnDefinitions = new ColumnDefinitionCollection {
                  new ColumnDefinition { Width = GridLength.Star },
                  new ColumnDefinition { Width = GridLength.Auto }
                };

                Grid.SetColumn(TrendTile, 0);
                Grid.SetColumn(Alarms, 0);
                Grid.SetColumn(ActionsGrid, 1);

              }

              // set up for Landscape
              ActionsGrid.VerticalOptions = LayoutOptions.FillAndExpand;
              ActionsGrid.Children.Clear();

              // Tile edge length, so the tiles together span the page height: with Height 600 and
              // 4 items each row is 150 high and the single column 150 wide, giving square tiles.
              var size = Height/Items.Count;

              // Rows and Columns

              // one column
              ActionsGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition {
                  Width = size,
                }
              };

              var rowDefinitions = new RowDefinitionCollection();

              // Tiles are recreated on every pass because the children were cleared above, and
              // item i goes to row i.
              for (int i=0;i<Items.Count;i++) {

                  rowDefinitions.Add(new RowDefinition { Height = size } );

                  // one row per item
                  ActionsGrid.Children.Add(new MaintenanceDashboardTile(Items[i]), 0, i );
              }

              // assign to grid
              ActionsGrid.RowDefinitions = rowDefinitions;

          } catch (Exception){
          } finally {
              _init = false;
          }
        }

        private void Portrait () {

          // ignore reactive calls when re-positioning
          if (_init) return;

          try {
            _init = true;

              // reset rows and cols previous setting
              Grid.SetColumn(TrendTile, 0);
              Grid.SetColumn(Alarms,0);
              Grid.SetColumn(ActionsGrid,0);
              Grid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = GridLength.Star }
              };             

              // Mirrors the landscape case with rows instead of columns, keeping the action grid
              // at Auto height below the star-sized areas.
              if (Context.AnyTrends.Value) {

                TrendTile.IsVisible = true;
                Grid.RowDefinitions = new RowDefinitionCollection {
                  new RowDefinition { Height = GridLength.Star },
                  new RowDefinition { Height = GridLength.Star },
                  new RowDefinition { Height = GridLength.Auto }
                };

                Grid.SetRow(TrendTile, 0);
                Grid.SetRow(Alarms, 1);
                Grid.SetRow(ActionsGrid, 2);

              } else {

                TrendTile.IsVisible = false;
                Grid.RowDefinitions = new RowDefinitionCollection {
                  new RowDefinition { Height = GridLength.Star },
                  new RowDefinition { Height = GridLength.Auto }
                };

                Grid.SetRow(TrendTile, 0);
                Grid.SetRow(Alarms, 0);
                Grid.SetRow(ActionsGrid, 1);

              }

              // set up for Portrait
              ActionsGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
              ActionsGrid.Children.Clear();

              // Same sizing as landscape but along the width: with Width 400 and 4 items each
              // column is 100 wide and the single row 100 high.
              var size = Width/Items.Count;

              // Rows and Columns

              // one row
              ActionsGrid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition {
                  Height = size,
                }
              };

              var columnDefinitions = new ColumnDefinitionCollection();

              for (int i=0;i<Items.Count;i++) {

                  columnDefinitions.Add(new ColumnDefinition { Width = size } );

                  ActionsGrid.Children.Add(new MaintenanceDashboardTile(Items[i]), i, 0 );
              }

              // assign to grid
              ActionsGrid.ColumnDefinitions = columnDefinitions;

          } catch (Exception){
          } finally {
              _init = false;
          }
        }            

        protected override void OnAppearing()
        {
          base.OnAppearing();
          (this.BindingContext as ElvaTo.Interfaces.IDisappearable)?.OnAppearing();
          (TrendContentView?.Content as TrendContentView)?.OnAppearing();
        }       

        protected override void OnDisappearing()
        {
          base.OnDisappearing();
          (this.BindingContext as ElvaTo.Interfaces.IDisappearable)?.OnDisappearing();
          (TrendContentView?.Content as TrendContentView)?.OnDisappearing();
        }

        /// <summary>
        /// Disposes the view model, if it is IDisposable, and the trend view before the base page.
        /// </summary>
        public override void Dispose()
        {
            (this.BindingContext as IDisposable)?.Dispose();
            (TrendContentView?.Content as TrendContentView)?.Dispose();

            base.Dispose();
        }
    }
}
