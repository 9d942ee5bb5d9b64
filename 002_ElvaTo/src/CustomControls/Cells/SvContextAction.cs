/*
 * An action button for a context-actions cell: a fixed-width label whose tap raises an event and
 * runs a command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// One action button of a ContextActionsCell: a tap raises Tapped and runs ActionCommand with
	/// the action's binding context as parameter.
	/// </summary>
	public class SvContextAction : ContentView
	{
		/// <summary>
		/// The fixed width of every action, in device-independent units.
		/// </summary>
		public const double ActionWidth = 84;

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SvContextAction));

		public static readonly BindableProperty ActionCommandProperty = BindableProperty.Create(nameof(ActionCommand), typeof(ICommand), typeof(SvContextAction));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public ICommand ActionCommand
		{
			get { return (ICommand)GetValue(ActionCommandProperty); }
			set { SetValue(ActionCommandProperty, value); }
		}

		public event EventHandler Tapped;

		public SvContextAction()
		{
			WidthRequest = ActionWidth;
			var label = new Label
			{
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.WordWrap
			};
			// The binding's source is this view itself, so the label follows the Text property and
			// not the BindingContext.
			label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
			Content = label;
			var tap = new TapGestureRecognizer();
			// Tapped is raised first, even when ActionCommand is null or cannot execute.
			tap.Tapped += (s, e) =>
			{
				Tapped?.Invoke(this, EventArgs.Empty);
				// CanExecute and Execute receive the same parameter, the action's BindingContext.
				if (ActionCommand?.CanExecute(BindingContext) == true)
					ActionCommand.Execute(BindingContext);
			};
			GestureRecognizers.Add(tap);
		}
	}
}
