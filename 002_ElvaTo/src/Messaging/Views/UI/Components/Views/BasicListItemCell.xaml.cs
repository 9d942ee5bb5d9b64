/*
 * Binds a cell to a ListItem: it loads the item's image, shows a button for each non-empty action,
 * and sends the item key on a cell tap, or the action text on a button tap, to SendMessage on the
 * item's Parent's Parent.
 */
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasicListItemCell : CustomControls.Cells.ContextActionsCell
	{
		public Command ActionClickCommand { get; private set; }
		public ListItem Context => BindingContext as ListItem;

		private bool _canTap = true;

		public BasicListItemCell()
		{
			// A parameter that isn't a string reaches Send as null.
			ActionClickCommand = new Command(x => Send(x as string));

			InitializeComponent();
		}

		protected override async void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// The buttons are updated only after the image load finishes.
			if (Context != null)
				await Context.LoadImage(imageView);

			// With no item, all three buttons are hidden and context actions stay off.
			Command1.IsVisible = !string.IsNullOrEmpty(Context?.Action1);
			Command1.Text = Context?.Action1;
			Command1.BindingContext = Context?.Action1;

			Command2.IsVisible = !string.IsNullOrEmpty(Context?.Action2);
			Command2.Text = Context?.Action2;
			Command2.BindingContext = Context?.Action2;

			Command3.IsVisible = !string.IsNullOrEmpty(Context?.Action3);
			Command3.Text = Context?.Action3;
			Command3.BindingContext = Context?.Action3;

			ShowContextActions = ContextActions.Any(x => x.IsVisible);
		}

		private void Cell_Clicked(object sender, EventArgs e)
		{
			Send(Context?.Key);
		}

		private void Send(string value)
		{
			// The flag stops a second send from starting while one is running; finally clears it
			// even if SendMessage throws.
			if (!_canTap)
				return;

			try
			{
				_canTap = false;
				Context?.Parent?.Parent?.SendMessage(value);
			}
			catch(Exception e)
			{
				Net.Shared.Helpers.Messager.Error(e);
			}
			finally
			{
				_canTap = true;
			}
		}
	}
}
