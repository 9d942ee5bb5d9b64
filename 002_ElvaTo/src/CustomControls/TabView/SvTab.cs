/*
 * Tab header with an image stacked over a tail-truncated label; the owning tab view toggles
 * IsSelected, which recolours both parts. TabId, TabView and Tag are plain stored values.
 */
using ElvaTo.CustomControls.Effects;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.TabView
{
	/// <summary>
	/// One tab of a SvTabsView: its header (image over text) and the TabView shown while selected.
	/// </summary>
	public class SvTab : ContentView
	{
		readonly Image _image = new Image { HorizontalOptions = LayoutOptions.Center };
		readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation };
		bool _isSelected;

		public SvTab()
		{
			Content = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { _image, _label } };
		}

		public int TabId { get; set; }

		public View TabView { get; set; }

		public object Tag { get; set; }

		public Color SelectedColor { get; set; }

		public Color UnSelectedColor { get; set; }

		public string Text { get => _label.Text; set => _label.Text = value; }

		public double TextSize { get => _label.FontSize; set => _label.FontSize = value; }

		/// <summary>
		/// Setting changes both width and height; reading returns the height only.
		/// </summary>
		public double ImageSize { get => _image.HeightRequest; set => _image.HeightRequest = _image.WidthRequest = value; }

		/// <summary>
		/// Writes a uniform Thickness; reading returns only the left side.
		/// </summary>
		public double TabPadding { get => Padding.Left; set => Padding = value; }

		public ImageSource TabImage { get => _image.Source; set => _image.Source = value; }

		/// <summary>
		/// Every set reapplies the colours even when the value is unchanged, so colours assigned
		/// later show only after the next set or SetSelectedState call.
		/// </summary>
		public bool IsSelected { get => _isSelected; set { _isSelected = value; SetSelectedState(); } }

		/// <summary>
		/// Colours text and image with SelectedColor or UnSelectedColor.
		/// </summary>
		public void SetSelectedState()
		{
			var color = IsSelected ? SelectedColor : UnSelectedColor;
			_label.TextColor = color;
			// Clearing first keeps at most one tint effect on the image.
			_image.Effects.Clear();
			_image.Effects.Add(new TintImageEffect(color));
		}
	}
}
