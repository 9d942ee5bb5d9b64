using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Page showing a Markdown text in the app's colours.
	/// </summary>
	public class MarkdownPage : ContentPage
	{
		readonly MarkdownView _view = new MarkdownView { Padding = 16 };

		public MarkdownPage()
		{
			_view.UpdateTheme();
			Content = _view;
		}

		public string Markdown
		{
			get => _view.Markdown;
			set => _view.Markdown = value;
		}
	}
}
