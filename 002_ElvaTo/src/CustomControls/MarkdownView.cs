/*
 * Wraps a MarkdownStackView in a ScrollView and forwards Markdown and Theme to it. UpdateTheme
 * also sets the scroll view's background to the theme color.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Scrollable MarkdownStackView.
	/// </summary>
	public class MarkdownView : ScrollView
	{
		readonly MarkdownStackView _stack = new MarkdownStackView();

		public MarkdownView()
		{
			Content = _stack;
		}

		public string Markdown
		{
			get => _stack.Markdown;
			set => _stack.Markdown = value;
		}

		public MarkdownTheme Theme => _stack.Theme;

		public void UpdateTheme()
		{
			_stack.UpdateTheme();
			BackgroundColor = Theme.BackgroundColor;
		}
	}
}
