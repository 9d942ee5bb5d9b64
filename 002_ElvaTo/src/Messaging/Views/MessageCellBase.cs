/*
 * Provides a shared bindable base for message list cells. It exposes width, page context,
 * alignment and colour properties, and routes changes of width and context to virtual hooks that
 * derived cells override to react. Bindings set these values one way, and the base hooks do
 * nothing.
 */
using Xamarin.Forms;

using ElvaTo.Interfaces;

using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;

namespace ElvaTo.Messaging.Views
{
	public class MessageCellBase : ViewCell, IMessageCell
	{
		/// <summary>
		/// Defaults to 150. The change callback casts the bindable to this class and passes only
		/// the new width to CellWidthChanged.
		/// </summary>
		public static readonly BindableProperty CellWidthProperty = BindableProperty.Create(nameof(CellWidth), typeof(double), typeof(MessageCellBase), 150.0, BindingMode.OneWay, propertyChanged: (b, o, n) => ((MessageCellBase)b).CellWidthChanged((double)n));
		public double CellWidth { get { return (double)GetValue(CellWidthProperty); } set { SetValue(CellWidthProperty, value); } }

		/// <summary>
		/// Unlike the width callback, this one passes both the old and the new context, so an
		/// override can detach from the previous one before using the next. Either value may be
		/// null, since the default is null.
		/// </summary>
		public static readonly BindableProperty ManagerProperty = BindableProperty.Create(nameof(Manager), typeof(MessagesPageContext), typeof(MessageCellBase), null, BindingMode.OneWay, propertyChanged: (b, o, n) => ((MessageCellBase)b).ManagerChanged((MessagesPageContext)o, (MessagesPageContext)n));
		public MessagesPageContext Manager { get { return (MessagesPageContext)GetValue(ManagerProperty); } set { SetValue(ManagerProperty, value); } }

		protected virtual void ManagerChanged(MessagesPageContext o, MessagesPageContext n)
		{
		}

		protected virtual void CellWidthChanged(double value)
		{
		}

		public static readonly BindableProperty AlignmentProperty = BindableProperty.Create(nameof(Alignment), typeof(LayoutOptions), typeof(MessageCellBase), LayoutOptions.Center, BindingMode.OneWay);
		public LayoutOptions Alignment { get { return (LayoutOptions)GetValue(AlignmentProperty); } set { SetValue(AlignmentProperty, value); } }

		public static readonly BindableProperty CellColorProperty = BindableProperty.Create(nameof(CellColor), typeof(Color), typeof(MessageCellBase), Color.White, BindingMode.OneWay);
		public Color CellColor { get { return (Color)GetValue(CellColorProperty); } set { SetValue(CellColorProperty, value); } }
		public static readonly BindableProperty UserColorProperty = BindableProperty.Create(nameof(UserColor), typeof(Color), typeof(AudioMessageCell), Color.FromRgb(255, 255, 255), BindingMode.OneWay);
		public Color UserColor { get { return (Color)GetValue(UserColorProperty); } set { SetValue(UserColorProperty, value); } }
	}
}
