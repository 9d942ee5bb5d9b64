/*
 * Backs an SvRadioButton with a native Android RadioButton and keeps Checked and Text in sync both
 * ways. Native check changes are written to the element, and element property changes are written
 * to the control.
 */
using Android.Content;
using Android.Widget;
using ElvaTo.CustomControls.RadioButton;
using Xamarin.Forms.Platform.Android;
namespace ElvaTo.Lib.Droid.Renderers {
	public class SvRadioButtonRenderer : ViewRenderer<SvRadioButton, RadioButton>{
		public SvRadioButtonRenderer(Context context) : base(context) {
		}

		protected override void OnElementChanged(ElementChangedEventArgs<SvRadioButton> e) {
			base.OnElementChanged(e);

			if (e.OldElement != null) {
				e.OldElement.PropertyChanged -= this.ElementOnPropertyChanged;
			}

			if (Control == null) {
				var checkBox = new RadioButton(this.Context);
				// The control and its CheckedChange subscription are created only once per
				// renderer, however often the element changes.
				checkBox.CheckedChange += this.CheckedChange;
				this.SetNativeControl(checkBox);
			}

			if (Control != null && e.NewElement != null) {
				Control.Text = e.NewElement.Text;
				Control.Checked = e.NewElement.Checked;
			}

			if (this.Element != null) {
				this.Element.PropertyChanged += this.ElementOnPropertyChanged;
			}
		}

		private void CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e) {
			// A tap on the native control updates the element, so bindings on Checked see the
			// user's choice.
			this.Element.Checked = e.IsChecked;
		}

		private void ElementOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (Control == null) {
				return;
			}

			// Only Checked and Text are mirrored; other element properties are left to the base
			// renderer.
			switch (e.PropertyName) {
				case nameof(this.Element.Checked):
					this.Control.Checked = this.Element.Checked;
					break;

				case nameof(this.Element.Text):
					Control.Text = this.Element.Text;
					break;
			}
		}
	}
}
