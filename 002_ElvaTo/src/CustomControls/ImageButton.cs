/*
 * An icon that acts as a button. A tap raises Clicked, runs Command, and then flashes PressedColor
 * as the background.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Tappable ThemedIcon: a tap flashes PressedColor behind the icon, raises Clicked and runs
	/// Command.
	/// </summary>
	public class ImageButton : ThemedIcon
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton));

		/// <summary>
		/// The default is Transparent, so without a set PressedColor the flash shows no visible
		/// color.
		/// </summary>
		public static readonly BindableProperty PressedColorProperty = BindableProperty.Create(nameof(PressedColor), typeof(Color), typeof(ImageButton), Color.Transparent);

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public Color PressedColor
		{
			get { return (Color)GetValue(PressedColorProperty); }
			set { SetValue(PressedColorProperty, value); }
		}

		public event EventHandler Clicked;

		public ImageButton()
		{
			var tap = new TapGestureRecognizer();
			// The order is Clicked, then Command with a null parameter, then the 150 ms flash.
			tap.Tapped += async (s, e) =>
			{
				Clicked?.Invoke(this, EventArgs.Empty);
				if (Command?.CanExecute(null) == true)
					Command.Execute(null);
				// The background from before the tap is saved here and put back once the delay
				// ends.
				var back = BackgroundColor;
				BackgroundColor = PressedColor;
				await System.Threading.Tasks.Task.Delay(150);
				BackgroundColor = back;
			};
			GestureRecognizers.Add(tap);
		}
	}
}
