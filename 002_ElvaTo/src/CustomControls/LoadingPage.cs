using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Page showing only a spinner and a text.
	/// </summary>
	public class LoadingPage : ContentPage
	{
		public LoadingPage(string text)
		{
			Content = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center },
					new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center }
				}
			};
		}
	}
}
