/*
 * Adds an attached boolean AutoSize property that any bindable object can carry, but only a
 * ViewCell reacts to it. Setting it true subscribes a shared static handler to the SizeChanged
 * event of the cell's View, and setting it false unsubscribes it. It also holds an Entry text
 * handler.
 */
using System;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Effects
{
	public static class AutoSizeBehavior
	{
		public static readonly BindableProperty AutoSizeProperty = BindableProperty.CreateAttached ("AutoSize", typeof(bool), typeof(AutoSizeBehavior), false, propertyChanged: OnAutoSizeChanged);

		public static bool GetAutoSize(BindableObject view)
		{
			return (bool) view.GetValue( AutoSizeProperty );
		}

		public static void SetAutoSize(BindableObject view, bool value)
		{
			view.SetValue( AutoSizeProperty, value );
		}

		/// <summary>
		/// Non-ViewCell targets return early, so the property is stored on them but does nothing.
		/// </summary>
		private static void OnAutoSizeChanged(BindableObject view, object oldValue, object newValue)
		{
			var viewCell = view as ViewCell;
			if (viewCell == null) {
				return;
			}

			bool isAutoSizingEnabled = (bool)newValue;
			// attach or remove a SizeChanged event-handler
			if (isAutoSizingEnabled) {
				viewCell.View.SizeChanged += View_SizeChanged;
			} else {
				viewCell.View.SizeChanged -= View_SizeChanged;
			}
		}

		private static void View_SizeChanged (object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Text that double.TryParse rejects, such as "12a", turns red, while "3.5" restores the
		/// default color.
		/// </summary>
		static void OnEntryTextChanged (object sender, TextChangedEventArgs args)
		{
			double result;
			bool isValid = double.TryParse (args.NewTextValue, out result);
			((Entry)sender).TextColor = isValid ? Color.Default : Color.Red;
		}
	}
}
