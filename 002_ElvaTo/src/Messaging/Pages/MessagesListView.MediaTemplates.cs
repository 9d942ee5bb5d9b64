/*
 * Builds the list's photo, video and attachment cell templates; every cell they create is bound to
 * this view for its width and chat color.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Views;
using ElvaTo.Messaging.Pages;

namespace ElvaTo.Messaging.Pages
{
	public partial class MessagesListView : ContentView, IDisappearable, IDisposable
	{
		/// <summary>
		/// Each read of these properties builds a new DataTemplate.
		/// </summary>
		DataTemplate PhotoMessageTemplate => CreateMessageCellTemplate<PhotoMessageCell> ();

		DataTemplate VideoMessageTemplate => CreateMessageCellTemplate<VideoMessageCell> ();

		DataTemplate AttachmentMessageTemplate => CreateMessageCellTemplate<AttachmentMessageCell> ();

		DataTemplate CreateMessageCellTemplate<TCell> () where TCell : MessageCellBase, new()
		{
			return new DataTemplate (() => {
				var cell = new TCell ();
				// The source is this view, not the cell's item, so all cells follow the view's
				// shared values.
				cell.SetBinding (MessageCellBase.CellWidthProperty, new Binding ("Manager.HalfPageWidth.Value", source: this));
				cell.SetBinding (MessageCellBase.UserColorProperty, new Binding ("ChatColor.Value", source: this));
				return cell;
			});
		}
	}
}
