/*
 * Shows ViewContent, or in its place a status panel. Every bindable property's change runs
 * Refresh, which recomputes what is visible from the current values. The panel shows while
 * IsLoading or DisplayInfo is true. HasError replaces Image with the built-in warning resource.
 * With DisplayInfo true, HasError true and Info "Failed", the content is hidden and the panel
 * shows the warning icon above "Failed".
 */
using ElvaTo.Helpers;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Shows ViewContent, or instead a panel while IsLoading (spinner) or DisplayInfo (Info text,
	/// with Image, or a warning icon when HasError).
	/// </summary>
	public class StatusView : ContentView
	{
		public static readonly BindableProperty IsLoadingProperty = Create(nameof(IsLoading), typeof(bool), false);
		public static readonly BindableProperty DisplayInfoProperty = Create(nameof(DisplayInfo), typeof(bool), false);
		public static readonly BindableProperty HasErrorProperty = Create(nameof(HasError), typeof(bool), false);
		public static readonly BindableProperty InfoProperty = Create(nameof(Info), typeof(string), null);
		public static readonly BindableProperty ImageProperty = Create(nameof(Image), typeof(string), null);
		public static readonly BindableProperty ViewContentProperty = Create(nameof(ViewContent), typeof(View), null);

		/// <summary>
		/// Every property is created here, so any change to one of them runs Refresh.
		/// </summary>
		static BindableProperty Create(string name, System.Type type, object value) =>
			BindableProperty.Create(name, type, typeof(StatusView), value, propertyChanged: (b, o, n) => ((StatusView)b).Refresh());

		public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }
		public bool DisplayInfo { get => (bool)GetValue(DisplayInfoProperty); set => SetValue(DisplayInfoProperty, value); }
		public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
		public string Info { get => (string)GetValue(InfoProperty); set => SetValue(InfoProperty, value); }
		/// <summary>Embedded resource name of the info image.</summary>
		public string Image { get => (string)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
		public View ViewContent { get => (View)GetValue(ViewContentProperty); set => SetValue(ViewContentProperty, value); }

		readonly ContentView _presenter = new ContentView();
		readonly ActivityIndicator _spinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
		readonly DrabeLia _image = new DrabeLia { HeightRequest = 64, WidthRequest = 64, HorizontalOptions = LayoutOptions.Center };
		readonly Label _info = new Label { HorizontalTextAlignment = TextAlignment.Center };
		readonly StackLayout _panel;

		public StatusView()
		{
			_info.SetDynamicResource(Label.TextColorProperty, "Black01");
			_panel = new StackLayout { Padding = 20, VerticalOptions = LayoutOptions.Center, Children = { _spinner, _image, _info } };
			// The panel comes after the presenter, so it sits on top within the same Grid cell.
			Content = new Grid { Children = { _presenter, _panel } };
			Refresh();
		}

		void Refresh()
		{
			// This guard covers calls that arrive before the constructor has built the panel.
			if (_panel == null)
				return;
			var status = IsLoading || DisplayInfo;
			// ViewContent is reassigned only when it differs, so an unrelated property change does
			// not attach the same view again.
			if (_presenter.Content != ViewContent)
				_presenter.Content = ViewContent;
			_presenter.IsVisible = !status;
			_panel.IsVisible = status;
			_spinner.IsVisible = _spinner.IsRunning = IsLoading;
			// HasError takes priority over Image.
			var image = HasError ? "ElvaTo.Resources.warning.png" : Image;
			if (_image.EmbeddedSource != image)
				_image.EmbeddedSource = image;
			// The image, including the warning, stays hidden while loading, so only the spinner
			// and the text show.
			_image.IsVisible = !IsLoading && !string.IsNullOrEmpty(image);
			_info.Text = Info;
			// An empty Info hides the label, so the panel does not keep space for it.
			_info.IsVisible = !string.IsNullOrEmpty(Info);
		}
	}
}
