using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Icon drawn from the app's drawable named by Source, tinted with Foreground by the platform
	/// renderer.
	/// </summary>
	public class ThemedIcon : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(ThemedIcon));

		public static readonly BindableProperty ForegroundProperty = BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(ThemedIcon), Color.Black);

		public string Source
		{
			get { return (string)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public Color Foreground
		{
			get { return (Color)GetValue(ForegroundProperty); }
			set { SetValue(ForegroundProperty, value); }
		}
	}
}
