/*
 * Presents a list cell whose content can be swiped or tapped aside to reveal a row of context
 * actions. Actions added to ContextActions are mirrored into ActionsGrid and recoloured by
 * position. Swipe, tap and size events set IsOpened and then call RefreshLayout, which reads
 * IsOpened, ShowContextActions and _smallScreen to place the grids. On narrow layouts the content
 * slides left over the actions; otherwise the actions grid slides in through a negative right
 * margin.
 */
using Net.Shared.Helpers;
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Helpers;
using ElvaTo.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.CustomControls.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[ContentProperty(nameof(ContextActionsCell.CellContent))]
	public partial class ContextActionsCell : ViewCell
	{
		/// <summary>
		/// Changes to this collection are applied to ActionsGrid by Actions_CollectionChanged,
		/// which is wired in the constructor.
		/// </summary>
		public IList<SvContextAction> ContextActions { get; set; }

		public bool IsOpened { get; private set; }

		/// <summary>
		/// Set while Cell_Tapped awaits, so a second tap in that window is ignored instead of
		/// raising Clicked twice.
		/// </summary>
		private bool _tapping;
		/// <summary>
		/// Set by UpdateScreenSize; RefreshLayout uses it to choose between the sliding-content and
		/// sliding-margin layouts.
		/// </summary>
		private bool _smallScreen;

		public event EventHandler Clicked;

		public ContextActionsCell()
		{
			var coll = new ObservableCollection<SvContextAction>();
			coll.CollectionChanged += Actions_CollectionChanged;

			ContextActions = coll;
			InitializeComponent();
		}

		/// <summary>
		/// Defaults to true; each change reruns RefreshLayout with animation, so turning it off
		/// closes an open panel.
		/// </summary>
		public static readonly BindableProperty ShowContextActionsProperty = BindableProperty.Create(nameof(ShowContextActions),
			typeof(bool),
			typeof(ContextActionsCell),
			defaultValue: true,
			propertyChanged: ShowContextActionsPropertyChanged);

		private static async void ShowContextActionsPropertyChanged(BindableObject bindable,
			object oldValue,
			object newValue)
		{
			if (!(bindable is ContextActionsCell contextCell))
				return;

			await contextCell.RefreshLayout();
		}

		public bool ShowContextActions
		{
			get { return (bool)GetValue(ShowContextActionsProperty); }
			set { SetValue(ShowContextActionsProperty, value); }
		}

		public static readonly BindableProperty CellContentProperty = BindableProperty.Create(nameof(CellContent),
			typeof(View),
			typeof(ContextActionsCell),
			propertyChanged: CellContentPropertyChanged);

		private static void CellContentPropertyChanged(BindableObject bindable,
			object oldValue,
			object newValue)
		{
			if (bindable is ContextActionsCell contextCell)
			{
				contextCell.CellContentPresenter.Content = contextCell.CellContent;
			}

			// The new view first binds to the cell itself; OnBindingContextChanged later replaces
			// that with the cell's own BindingContext.
			if (newValue is View view)
			{
				view.BindingContext = bindable;
			}
		}

		public View CellContent
		{
			get { return (View)GetValue(CellContentProperty); }
			set { SetValue(CellContentProperty, value); }
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (CellContent == null)
				return;

			CellContent.BindingContext = BindingContext;
		}

		/// <summary>
		/// An added action gets Theme40, Theme30 or Theme20 when the grid holds 0, 1, or 2 or more
		/// children.
		/// </summary>
		private void Actions_CollectionChanged(object sender,
			NotifyCollectionChangedEventArgs e)
		{
			foreach (var panelAction in e.NewItems.OfTypeOrNull<SvContextAction>())
			{
				panelAction.BackgroundColor =
					Color.FromHex(ActionsGrid.Children.Count < 1
								  ? AppHexColors.Theme40
								  : ActionsGrid.Children.Count < 2
								  ? AppHexColors.Theme30
								  : AppHexColors.Theme20);

				panelAction.Tapped += Action_Tapped;

				ActionsGrid.Children.Add(panelAction);
			}

			foreach (var panelAction in e.OldItems.OfTypeOrNull<SvContextAction>())
			{
				ActionsGrid.Children.Remove(panelAction);
			}

			// Positions 0–2 are then recoloured, so order decides colour: after three adds the
			// children read Theme20, Theme30, Theme40. A fourth keeps the Theme20 it got when
			// added.
			SetColor(0, AppHexColors.Theme20);
			SetColor(1, AppHexColors.Theme30);
			SetColor(2, AppHexColors.Theme40);
		}

		private void SetColor(int index, string hex)
		{
			var action = ActionsGrid.Children.ElementAtOrDefault(index);
			if (action != null)
			{
				action.BackgroundColor = Color.FromHex(hex);
			}
		}

		/// <summary>
		/// Choosing an action closes the panel at once, without animation.
		/// </summary>
		private async void Action_Tapped(object sender, EventArgs e)
		{
			IsOpened = false;
			await RefreshLayout(false);
		}

		private async void ActionsGrid_SizeChanged(object sender, EventArgs e)
		{
			UpdateScreenSize();
			await RefreshLayout();
		}

		/// <summary>
		/// Only a switch between narrow and wide mode resets the cell, closing it without
		/// animation.
		/// </summary>
		private async void TouchSupportFrame_SizeChanged(object sender, EventArgs e)
		{
			if (UpdateScreenSize())
			{
				IsOpened = false;
				await RefreshLayout(false);
			}
		}

		private async void TouchSupportFrame_SwipedLeft(object sender, EventArgs e)
		{
			IsOpened = true;
			await RefreshLayout();
		}

		private async void TouchSupportFrame_SwipedRight(object sender, EventArgs e)
		{
			IsOpened = false;
			await RefreshLayout();
		}

		private async void TouchSupportFrame_Tapped(object sender, EventArgs e)
		{
			IsOpened = !IsOpened;
			await RefreshLayout();
		}

		/// <summary>
		/// Closes the panel before Clicked is raised; exceptions from handlers are logged through
		/// Error.
		/// </summary>
		private async void Cell_Tapped(object sender, EventArgs e)
		{
			if (_tapping)
				return;

			try
			{
				_tapping = true;

				IsOpened = false;
				await RefreshLayout(false);

				Clicked?.Invoke(this, e);
			}
			catch (Exception ex)
			{
				ex.Error();
			}
			finally
			{
				_tapping = false;
			}
		}

		/// <summary>
		/// Must run after IsOpened is set; every path ends with ActionsGrid visibility matching the
		/// open state.
		/// </summary>
		private async Task RefreshLayout(bool animate = true)
		{
			try
			{
				// Narrow mode: CellGrid spans both columns and is translated left by the actions'
				// width to uncover them.
				if (_smallScreen)
				{
					Grid.SetColumnSpan(CellGrid, 2);
					ActionsGrid.Margin = new Thickness(0);

					if (IsOpened && ShowContextActions)
					{
						ActionsGrid.IsVisible = true;
						// Before ActionsGrid has been measured its width is 0, so no translation
						// happens until a later refresh.
						if (ActionsGrid.Width > 0)
						{
							if (animate)
							{
								await CellGrid.TranslateTo(-ActionsGrid.Width, 0, 250, Easing.CubicOut);
							}
							else
							{
								CellGrid.TranslationX = -ActionsGrid.Width;
							}
						}
					}
					else
					{
						if (animate)
						{
							await CellGrid.TranslateTo(0, 0, 250, Easing.CubicOut);
						}
						else
						{
							CellGrid.TranslationX = 0;
						}

						ActionsGrid.IsVisible = false;
					}
				}
				else
				{
					// Wide mode: the content keeps its own column and only ActionsGrid moves.
					Grid.SetColumnSpan(CellGrid, 1);
					CellGrid.TranslationX = 0;
					if (IsOpened && ShowContextActions)
					{
						if (animate)
						{
							// Pushes the grid off to the right before it is shown, since its width
							// is not yet known. Three actions of width 80 give a margin of -240.
							ActionsGrid.Margin = new Thickness(0, 0, -3 * SvContextAction.ActionWidth, 0);
							ActionsGrid.IsVisible = true;
							if (ActionsGrid.Width > 0)
							{
								ActionsGrid.Margin = new Thickness(0, 0, -ActionsGrid.Width, 0);

								ActionsGrid.Animate(
									"open",
									(x) =>
									{
										ActionsGrid.Margin = new Thickness(0, 0, x, 0);
									},
									start: -ActionsGrid.Width,
									end: 0,
									length: 250,
									easing: Easing.CubicOut
								);
							}
						}
						else
						{
							ActionsGrid.Margin = new Thickness(0);
							ActionsGrid.IsVisible = true;
						}
					}
					else
					{
						if (animate)
						{
							// Animates the margin from 0 to -Width; hiding and resetting the
							// margin wait for the finished callback.
							ActionsGrid.Animate(
								"close",
								(x) =>
								{
									ActionsGrid.Margin = new Thickness(0, 0, x, 0);
								},
								0,
								-ActionsGrid.Width,
								length: 250,
								easing: Easing.CubicOut,
								finished: (a, b) =>
								{
									ActionsGrid.IsVisible = false;
									ActionsGrid.Margin = new Thickness(0);
								}
							);
						}
						else
						{
							ActionsGrid.IsVisible = false;
							ActionsGrid.Margin = new Thickness(0);
						}
					}
				}
			}
			catch (Exception exc)
			{
				"[ORVEK]".LogWarn(exc);
			}
		}

		/// <summary>
		/// Returns true only when the narrow/wide mode flips; errors are logged and leave the mode
		/// unchanged.
		/// </summary>
		private bool UpdateScreenSize()
		{
			try
			{
				// Narrow when the actions need more than a third of the frame: frame 300 and
				// actions 120 give 99 < 120, so narrow.
				var isSmall = (TouchSupportFrameAction.Width * 0.33) < ActionsGrid.Width;
				var changed = _smallScreen != isSmall;

				_smallScreen = isSmall;

				return changed;
			}
			catch (Exception exc)
			{
				"[ORVEK]".LogWarn(exc);
				return false;
			}
		}
	}
}
