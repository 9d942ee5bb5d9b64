/*
 * Lays out action tile views from a location view model in a grid inside a scroll view. The grid
 * is rebuilt when the model raises TilesUpdated, and when the view's orientation flips between
 * landscape and portrait. On a tile update, work is posted to the main thread: old children are
 * removed and disposed, the model's tile factory builds new views in OrderedTiles order, and the
 * views are then arranged. Arranging runs through the CriticalWorker in two steps. FindPlaces
 * packs tiles first-fit into a bool occupancy map and records the grid size, then PlaceViews
 * builds the row and column definitions and adds the children. The _disposed flag is checked
 * between steps, so work started before Dispose stops early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Core;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Net.Shared.Helpers;
using System.Diagnostics;


namespace ElvaTo.Garlatia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocationView : ContentView, IDisposable, IDisappearable
	{
		readonly CriticalWorker worker = new CriticalWorker();
		private Stopwatch _watch = new Stopwatch();

		ILocationViewModel _viewModel;
		bool _disposed;

		/// <summary>
		/// Last allocated size, used to detect orientation flips and to derive the column count.
		/// </summary>
		double _width;
		double _height;

		/// <summary>
		/// Written by FindPlaces and read by PlaceViews, so placement must follow a FindPlaces
		/// pass.
		/// </summary>
		int RowsNumber;
		int ColumnsNumber;

		public LocationView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Cleared so that a view disposed earlier can be rebuilt once it gets a new binding
			// context.
			_disposed = false;
			// Detaches from the previous model before it is replaced, so its events no longer
			// reach this view.
			Unsubscribe();

			_viewModel = BindingContext as ILocationViewModel;

			Subscribe();

			// Forces an initial build for the new context; with no model, GenerateViews returns an
			// empty list and the grid is simply cleared.
			TilesUpdated(this, EventArgs.Empty);
		}

		public void OnAppearing()
		{
			ActionsScrollView.ForceLayout();
			foreach (IDisappearable viewModel in ActionsGrid.Children.OfType<IDisappearable>())
			{
				viewModel.OnAppearing();
			}
		}


		public void OnDisappearing()
		{
			foreach (IDisappearable viewModel in ActionsGrid.Children.OfType<IDisappearable>())
			{
				viewModel.OnDisappearing();
			}
		}

		void Subscribe()
		{
			if (_viewModel != null)
			{
				_viewModel.TilesUpdated += TilesUpdated;
				_viewModel.IsSingleAction.PropertyChanged += IsSingleAction_PropertyChanged;
			}
		}

		void Unsubscribe()
		{
			if (_viewModel != null)
			{
				_viewModel.TilesUpdated -= TilesUpdated;
				_viewModel.IsSingleAction.PropertyChanged -= IsSingleAction_PropertyChanged;
			}
		}

		void Cleanup()
		{
			// Cancels the token of any arrangement in progress before its children are removed.
			worker?.Cancel();
			// Disposable children are captured before Clear and disposed only after they leave the
			// grid.
			var oldChildren = ActionsGrid.Children.OfType<IDisposable>().ToList();
			ActionsGrid.Children.Clear();
			foreach (var child in oldChildren)
			{
				child.Dispose();
			}
		}

		public void Dispose()
		{
			_disposed = true;
			Unsubscribe();
			_viewModel = null;
			Cleanup();
		}

		protected override async void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// True when the width-greater-than-height test differs from the previous size: 400x800
			// after 0x0 gives false, while 800x400 after 400x800 gives true.
			var landscapeChanged = !((_width > _height) == (width > height));

			_width = width;
			_height = height;

			if (landscapeChanged)
			{
				await ArrangeViews(ActionsGrid.Children.ToList());
			}
		}

		void IsSingleAction_PropertyChanged(object sender, PropertyChangedEventArgs e) { }

		void TilesUpdated(object sender, EventArgs e)
		{
			if (_disposed) return;
			// Checked again inside the posted action, because Dispose may run before the main
			// thread picks it up.
			AsyncHelper.PostInMainThread(async () =>
			{
				if (_disposed) return;
				Cleanup();
				var newTiles = GenerateViews();


				await ArrangeViews(newTiles);
			}, ex => Messager.LogTrace("[GARLATIA]", ex, "TilesUpdated error"));
		}

		IList<View> GenerateViews()
		{
			var views = new List<View>();
			if (_viewModel == null)
			{
				return views;
			}

			_viewModel.ActionTilesFactory.Reset();
			foreach (var actionTileViewModel in _viewModel.OrderedTiles)
			{
				try
				{
					// A tile that fails is logged and skipped, so the remaining tiles are still
					// generated.
					var tileViewForAction = _viewModel.ActionTilesFactory?.GenerateView(actionTileViewModel);
					// Disposal during generation returns an empty list rather than the partial
					// one.
					if (_disposed)
					{
						return new List<View>();
					}
					if (tileViewForAction is View view)
					{
						views.Add(view);
					}
				}
				catch (Exception ex)
				{
					Messager.LogTrace("[GARLATIA]", ex, "Unable to generate action tile");
				}
			}

			return views;
		}





		async Task ArrangeViews(IList<View> views)
		{
			try
			{
				if (_disposed)
				{
					return;
				}
				Messager.LogTrace("[GARLATIA]", $"ArrangeViews. {_width}x{_height} Count: {ActionsGrid.Children.Count}");

				// Cleared before the empty check, so an empty tile list leaves an empty grid.
				ActionsGrid.Children.Clear();
				if (views.Count == 0)
				{
					return;
				}

				await worker.DoWork(async token =>
				{
					if (_disposed)
					{
						return;
					}
					_watch.Restart();
					ActionsGrid.Children.Clear();

					// One column per 100 units of width, with a minimum of 4: width 650 gives 6
					// columns, width 320 or an unallocated 0 gives 4.
					var numberOfColumns = Math.Max(4, (int)(_width / 100));
					var maxRows = AppConfiguration.Config.GarlatiaMaxRowsCount;
					// Cancellation inside FindPlaces throws rather than returning a partial
					// result.
					var viewPlaces = FindPlaces(views, numberOfColumns, maxRows, token);
					if (_disposed)
					{
						return;
					}

					await PlaceViews(viewPlaces, token);

					Messager.LogTrace("[GARLATIA]", $"ArrangeViews in {_watch.ElapsedMilliseconds} ms. Grid: Columns: {ActionsGrid.ColumnDefinitions.Count}; Rows: {ActionsGrid.RowDefinitions.Count}; Count: {ActionsGrid.Children.Count}");
				});
			}
			catch (Exception ex)
			{
				Messager.LogTrace("[GARLATIA]", ex, $"ArrangeViews failed in {_watch.ElapsedMilliseconds} ms. Grid: Columns: {ActionsGrid?.ColumnDefinitions.Count}; Rows: {ActionsGrid?.RowDefinitions.Count}; Count: {ActionsGrid?.Children.Count}");
			}
		}

		/// <summary>
		/// Each tuple is (left, right, top, bottom) with exclusive right and bottom edges, matching
		/// the Grid.Children.Add overload used below.
		/// </summary>
		async Task PlaceViews(Dictionary<View, (int, int, int, int)> viewPlaces, CancellationToken token)
		{
			if (_disposed || token.IsCancellationRequested)
			{
				return;
			}
			try
			{
				ActionsScrollView.BatchBegin();
				ActionsGrid.Children.Clear();
				ActionsGrid.ColumnDefinitions.Clear();
				ActionsGrid.RowDefinitions.Clear();
				for (var column = 0; column < ColumnsNumber; column++)
				{
					ActionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				}

				for (var row = 0; row < RowsNumber; row++)
				{
					// Every occupied row is 75 units high; the extra star row added after this
					// loop takes any leftover height.
					ActionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) });
				}

				ActionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var watch = new Stopwatch();
				watch.Start();
				foreach (var place in viewPlaces)
				{
					if (_disposed || token.IsCancellationRequested) { return; }
					ActionsGrid.Children.Add(place.Key, place.Value.Item1, place.Value.Item2, place.Value.Item3, place.Value.Item4);

					// After 200 ms of adding children, yields for 100 ms so the UI stays
					// responsive; cancellation during the delay throws.
					if (watch.ElapsedMilliseconds > 200)
					{
						if (_disposed || token.IsCancellationRequested) { return; }
						await Task.Delay(100, token).ConfigureAwait(true);
						watch.Restart();
					}
				}
			}
			finally
			{
				// The scroll offset is read before BatchCommit and, on iOS, restored without
				// animation. Because this is a finally block, it also runs after an early return.
				var scrollX = ActionsScrollView.ScrollX;
				var scrollY = ActionsScrollView.ScrollY;
				ActionsScrollView.BatchCommit();
				if (Device.RuntimePlatform == Device.iOS)
				{
					ActionsScrollView.ScrollToAsync(scrollX, scrollY, false).SilentRun();
				}
			}
		}



		/// <summary>
		/// Returns true only when every cell of the w by h rectangle at (x, y) is free; the matrix
		/// is indexed [column][row], and callers keep the rectangle in bounds.
		/// </summary>
		bool FitIntoGrid(bool[][] matrix, int x, int y, int w, int h)
		{
			for (var pX = x; pX < (x + w); pX++)
			{
				for (var pY = y; pY < (y + h); pY++)
				{
					if (matrix[pX][pY])
					{
						return false;
					}
				}
			}
			return true;
		}

		void OccupyGrid(bool[][] matrix, int x, int y, int w, int h)
		{
			for (var pX = x; pX < (x + w); pX++)
			{
				for (var pY = y; pY < (y + h); pY++)
				{
					matrix[pX][pY] = true;
				}
			}
		}

		//returns (X1,X2,Y1,Y2) 
		Dictionary<View, (int, int, int, int)> FindPlaces(IList<View> views, int columns, int rows, CancellationToken token)
		{
			// First-fit search: rows from top to bottom, then columns from left to right. With 4
			// columns and default 2x2 tiles, the first tile lands at (0,2,0,2), the second at
			// (2,4,0,2) and the third at (0,2,2,4), leaving RowsNumber at 4.
			var cnt = 0;
			var places = new Dictionary<View, (int, int, int, int)>();

			var busyMap = new bool[columns][];
			for (int column = 0; column < columns; column++)
			{
				busyMap[column] = new bool[rows];
			}

			ColumnsNumber = columns;
			// Grows to the lowest bottom edge of any placed tile.
			RowsNumber = 0;

			foreach (var view in views)
			{
				cnt++;
				if (_disposed)
				{
					return places;
				}
				token.ThrowIfCancellationRequested();
				// Views that are not IActionTileView count as 2x2.
				var width = (view as IActionTileView)?.TileWidth ?? 2;
				var height = (view as IActionTileView)?.TileHeight ?? 2;

				//spin rows
				var notFoundYet = false;
				// A tile wider than the column count or taller than the row limit never enters
				// these loops, so it gets no place and is not shown.
				for (var row = 0; row <= rows - height; row++)
				{
					//spin columns
					for (var column = 0; column <= columns - width; column++)
					{
						if (_disposed)
						{
							return places;
						}
						token.ThrowIfCancellationRequested();
						if (FitIntoGrid(busyMap, column, row, width, height))
						{
							if (_disposed)
							{
								return places;
							}
							token.ThrowIfCancellationRequested();

							if (RowsNumber < row + height)
							{
								RowsNumber = row + height;
							}

							places[view] = (column, column + width, row, row + height);
							OccupyGrid(busyMap, column, row, width, height);

							token.ThrowIfCancellationRequested();
							// Set once the tile is placed; this breaks the column loop here and
							// the row loop below.
							notFoundYet = true;
							break;
						}
					}

					if (notFoundYet)
					{
						break;
					}
				}

				if (!notFoundYet)
				{
					// cnt is the tile's 1-based position in the views list.
					Messager.LogWarn("[GARLATIA]", $"Not found enough space for fitting the tile: {cnt}");
				}
			}

			return places;
		}
	}
}
