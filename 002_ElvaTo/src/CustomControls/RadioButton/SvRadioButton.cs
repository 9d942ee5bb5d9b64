/*
 * A bindable radio button with a text and a checked state.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls.RadioButton
{
	/// <summary>
	/// A radio button with its text; the platform renderer draws it.
	/// </summary>
	public class SvRadioButton : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SvRadioButton), null);
		/// <summary>
		/// The binding is two-way by default, so when Checked changes on the control, a bound
		/// source receives the new value.
		/// </summary>
		public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(SvRadioButton), false, BindingMode.TwoWay);

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public bool Checked
		{
			get => (bool)GetValue(CheckedProperty);
			set => SetValue(CheckedProperty, value);
		}
	}
}
