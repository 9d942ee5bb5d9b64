/*
 * Builds the block's visual content from its context's Layout and Source.Items, creating one
 * BasicTextImageView bound to each item. A three-column grid fills row by row, a single-row grid
 * gives each item an equal column, a horizontal stack scrolls sideways, and a vertical stack lists
 * items downward. Each case replaces Content, and a layout value not matched leaves Content
 * unchanged.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ButtonBlockComponentView : ComponentViewBase
	{
		/// <summary>
		/// Yields null when the base context is not a ButtonBlockComponent.
		/// </summary>
		protected new ButtonBlockComponent Context => base.Context as ButtonBlockComponent;

		public ButtonBlockComponentView ()
		{
			InitializeComponent ();
		}

		protected override void InitComponent(){

			switch (Context.Layout) {
				case ItemsLayouts.WrapPanel:
				{
					Grid grid = new Grid () {ColumnSpacing=10};
					grid.ColumnDefinitions.Add (new ColumnDefinition ());
					grid.ColumnDefinitions.Add (new ColumnDefinition ());
					grid.ColumnDefinitions.Add (new ColumnDefinition ());

					int column = 0;
					int row = 0;
					foreach (var item in Context.Source.Items) {
						BasicTextImageView textImageView = new BasicTextImageView () { BindingContext = item, HorizontalOptions = LayoutOptions.Fill };
						Grid.SetRow (textImageView, row);
						Grid.SetColumn (textImageView, column);
						grid.Children.Add (textImageView);

						// Items fill left to right and wrap after the third column, so five items
						// take cells (0,0),(0,1),(0,2),(1,0),(1,1).
						column++;
						if (column >= 3) {
							column = 0;
							row++;
						}
					}
					Content = grid;
					break;
				}
				case ItemsLayouts.HorizontalUniform:
				{
					Grid grid = new Grid () { ColumnSpacing=10 };
					foreach (var item in Context.Source.Items) {

						BasicTextImageView textImageView = new BasicTextImageView () { BindingContext = item, HorizontalOptions = LayoutOptions.Fill };
						// The column index is read before its definition is added, so item n lands
						// in column n; default definitions share the width equally.
						Grid.SetColumn (textImageView, grid.ColumnDefinitions.Count);
						grid.Children.Add (textImageView);
						grid.ColumnDefinitions.Add (new ColumnDefinition ());

					}

					Content = grid;
					break;
				}
				case ItemsLayouts.HorizontalStack:
				{
					StackLayout stack = new StackLayout () { Orientation = StackOrientation.Horizontal, Spacing=10 };
					foreach (var item in Context.Source.Items) {
						stack.Children.Add (new BasicTextImageView () { BindingContext = item });
					}
					// Scrolling lets the stack grow wider than the available space.
					ScrollView scrollView = new ScrollView ();
					scrollView.HorizontalOptions = LayoutOptions.Fill;
					scrollView.Orientation = ScrollOrientation.Horizontal;
					scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
					scrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Default;
					scrollView.Content = stack;
					Content = scrollView;
					break;
				}
				case ItemsLayouts.VerticalStack:
				{
					StackLayout stack = new StackLayout () { Orientation = StackOrientation.Vertical, Spacing=10 };
					foreach (var item in Context.Source.Items) {
						stack.Children.Add (new BasicTextImageView () { BindingContext = item });
					}
					Content = stack;
					break;
				}
			}

		}

	}

}
