/*
 * Parses Markdown with Markdig and builds Xamarin.Forms views from it. Setting Markdown or calling
 * UpdateTheme clears the stack and renders again. AddBlock turns each block into a view and
 * recurses through containers, list items and quotes. Inline content becomes the Spans of one
 * FormattedString per heading or paragraph, and AddInline carries font attributes and the current
 * link down the inline tree. Block types with no case, such as raw HTML, produce nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaTo.Helpers;
using System.Collections;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Colours and size of rendered markdown.
	/// </summary>
	public class MarkdownTheme
	{
		/// <summary>
		/// These defaults apply until UpdateTheme replaces the whole theme.
		/// </summary>
		public Color BackgroundColor { get; set; } = Color.Transparent;
		public Color TextColor { get; set; } = Color.Black;
		public Color LinkColor { get; set; } = Color.Blue;
		public Color CodeBackgroundColor { get; set; } = Color.LightGray;
		public double FontSize { get; set; } = 14;
	}

	/// <summary>
	/// Renders Markdown (parsed with Markdig) as one view per block: headings, paragraphs, lists,
	/// quotes, code and rules. Links open in the browser when tapped.
	/// </summary>
	public class MarkdownStackView : StackLayout
	{
		string _markdown;

		public MarkdownTheme Theme { get; private set; } = new MarkdownTheme();

		/// <summary>
		/// Every assignment renders again, even when the text is unchanged.
		/// </summary>
		public string Markdown
		{
			get => _markdown;
			set { _markdown = value; Render(); }
		}

		/// <summary>
		/// Replaces Theme with the app's current colours and renders again.
		/// </summary>
		public void UpdateTheme()
		{
			// The new theme keeps the default FontSize of 14, because only the colors are set.
			Theme = new MarkdownTheme
			{
				BackgroundColor = Color.FromHex(AppHexColors.White10),
				TextColor = Color.FromHex(AppHexColors.Black01),
				LinkColor = Color.FromHex(AppHexColors.Theme30),
				CodeBackgroundColor = Color.FromHex(AppHexColors.Pearl09)
			};
			BackgroundColor = Theme.BackgroundColor;
			Render();
		}

		void Render()
		{
			// Clearing first means null or empty Markdown leaves the view empty.
			Children.Clear();
			if (string.IsNullOrEmpty(_markdown))
				return;
			foreach (var block in Markdig.Markdown.Parse(_markdown))
				AddBlock(Children, block);
		}

		void AddBlock(IList<View> views, object block)
		{
			// List and quote blocks are also ContainerBlocks, so their cases must come before the
			// generic container case, or they would be flattened.
			switch (block)
			{
				case Markdig.Syntax.HeadingBlock heading:
					// Size shrinks by level: with a FontSize of 14, level 1 gives 25.9 and level 6
					// gives 15.4.
					views.Add(Text(heading.Inline, Theme.FontSize * (2 - 0.15 * heading.Level), FontAttributes.Bold));
					break;
				case Markdig.Syntax.ParagraphBlock paragraph:
					views.Add(Text(paragraph.Inline, Theme.FontSize, FontAttributes.None));
					break;
				case Markdig.Syntax.CodeBlock code:
					views.Add(new Label { Text = code.Lines.ToString(), FontFamily = "monospace", FontSize = Theme.FontSize, TextColor = Theme.TextColor, BackgroundColor = Theme.CodeBackgroundColor, Padding = 8 });
					break;
				case Markdig.Syntax.ThematicBreakBlock _:
					views.Add(new BoxView { HeightRequest = 1, Color = Theme.TextColor });
					break;
				case Markdig.Syntax.ListBlock list:
					// A list marked to start at "3" numbers its items 3, 4, 5. When the start does
					// not parse, numbering begins at 1.
					var number = int.TryParse(list.OrderedStart, out var start) ? start : 1;
					foreach (var item in list.OfType<Markdig.Syntax.ListItemBlock>())
						views.Add(Indent(new Label { Text = list.IsOrdered ? $"{number++}." : "•", FontSize = Theme.FontSize, TextColor = Theme.TextColor }, item));
					break;
				case Markdig.Syntax.QuoteBlock quote:
					// A quote shows as a 3-unit bar in LinkColor beside its content.
					views.Add(Indent(new BoxView { WidthRequest = 3, Color = Theme.LinkColor }, quote));
					break;
				case Markdig.Syntax.ContainerBlock container:
					foreach (var child in container)
						AddBlock(views, child);
					break;
			}
		}

		/// <summary>
		/// The child blocks go through AddBlock, so nested lists and quotes get indented one more
		/// level.
		/// </summary>
		View Indent(View mark, IEnumerable blocks)
		{
			var stack = new StackLayout { Spacing = 4, HorizontalOptions = LayoutOptions.FillAndExpand };
			foreach (var child in blocks)
				AddBlock(stack.Children, child);
			return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { mark, stack } };
		}

		/// <summary>
		/// The Label sets no color of its own; each Span carries its size, attributes and color.
		/// </summary>
		Label Text(object inline, double size, FontAttributes attributes)
		{
			var text = new FormattedString();
			AddInline(text, inline, size, attributes, null);
			return new Label { FormattedText = text };
		}

		void AddInline(FormattedString text, object inline, double size, FontAttributes attributes, string link)
		{
			// EmphasisInline and LinkInline are both ContainerInlines, so the emphasis case must
			// come before the generic container case.
			switch (inline)
			{
				case Markdig.Syntax.Inlines.LiteralInline literal:
					Add(text, literal.Content.ToString(), size, attributes, link);
					break;
				case Markdig.Syntax.Inlines.HtmlEntityInline entity:
					Add(text, entity.Transcoded.ToString(), size, attributes, link);
					break;
				case Markdig.Syntax.Inlines.LineBreakInline lineBreak:
					// A soft line break becomes a space, so the lines of a paragraph flow
					// together.
					Add(text, lineBreak.IsHard ? "\n" : " ", size, attributes, link);
					break;
				case Markdig.Syntax.Inlines.CodeInline code:
					Add(text, code.Content.ToString(), size, attributes, link).BackgroundColor = Theme.CodeBackgroundColor;
					break;
				case Markdig.Syntax.Inlines.AutolinkInline autolink:
					Add(text, autolink.Url, size, attributes, autolink.Url);
					break;
				case Markdig.Syntax.Inlines.EmphasisInline emphasis:
					foreach (var child in emphasis)
						AddInline(text, child, size, attributes | (emphasis.DelimiterCount > 1 ? FontAttributes.Bold : FontAttributes.Italic), link);
					break;
				case Markdig.Syntax.Inlines.ContainerInline container:
					// A link passes its URL down to its children. An image link does not and keeps
					// the outer link, and image content is not rendered except for any literal
					// text inside it.
					var url = container is Markdig.Syntax.Inlines.LinkInline linkInline && !linkInline.IsImage ? linkInline.Url : link;
					foreach (var child in container)
						AddInline(text, child, size, attributes, url);
					break;
			}
		}

		Span Add(FormattedString text, string value, double size, FontAttributes attributes, string link)
		{
			// Any link is drawn in LinkColor, but only an absolute URI is underlined and opens
			// when tapped.
			var span = new Span { Text = value, FontSize = size, FontAttributes = attributes, TextColor = link == null ? Theme.TextColor : Theme.LinkColor };
			if (link != null && Uri.TryCreate(link, UriKind.Absolute, out var uri))
			{
				span.TextDecorations = TextDecorations.Underline;
				span.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Device.OpenUri(uri)) });
			}
			text.Spans.Add(span);
			return span;
		}
	}
}
