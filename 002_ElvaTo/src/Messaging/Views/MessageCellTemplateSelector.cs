/*
 * Picks the cell template for each list item. Placeholder items for loading earlier or later
 * messages and end-of-filter notices get their own templates, and real messages are mapped by
 * media type.
 */
using Xamarin.Forms;

using ElvaTo.Interfaces;

using Messaging.Shared.Models;

namespace ElvaTo.Messaging.Views
{
	public class MessageCellTemplateSelector : DataTemplateSelector
	{
		public DataTemplate AudioMessageTemplate { get; set; }
		public DataTemplate TextMessageTemplate { get; set; }
		public DataTemplate PhotoMessageTemplate { get; set; }
		public DataTemplate VideoMessageTemplate { get; set; }
		public DataTemplate AttachmentMessageTemplate { get; set; }
		public DataTemplate LoadPrevTemplate { get; set; }
		public DataTemplate LoadNextTemplate { get; set; }
		public DataTemplate NoMoreFilterLoadingTemplatePrev { get; set; }
		public DataTemplate NoMoreFilterLoadingTemplateNext { get; set; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if (item is LoadPrevMessagesButton) {
				return LoadPrevTemplate;
			}

			if (item is LoadNextMessagesButton) {
				return LoadNextTemplate;
			}

			if (item is NoMoreFilterLoadingTextPrev) {
				return NoMoreFilterLoadingTemplatePrev;
			}

			if (item is NoMoreFilterLoadingTextNext) {
				return NoMoreFilterLoadingTemplateNext;
			}

			// This check comes after the placeholder types, so any other item that is not a
			// message falls back to the attachment template rather than failing.
			if (!(item is Message message)) {
				return AttachmentMessageTemplate;
			}

			switch (message.MediaType) {
			case MediaTypes.Text:
				return TextMessageTemplate;
			case MediaTypes.Photo:
				return PhotoMessageTemplate;
			case MediaTypes.Audio:
				return AudioMessageTemplate;
			case MediaTypes.Video:
				return VideoMessageTemplate;
			// Documents and any unlisted media type share the attachment template. A template
			// property left unset yields null.
			case MediaTypes.Document:
				return AttachmentMessageTemplate;
			default:
				return AttachmentMessageTemplate;
			}
		}
	}
}
