/*
 * Defines a list cell with three string bindable properties, Text, Detail and Image, each starting
 * as an empty string and binding two-way by default.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
    public class NativeCell : ViewCell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(NativeCell), "", BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(NativeCell), "", BindingMode.TwoWay);

        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        /// <summary>
        /// Image here is a plain string, unlike the ImageSource used by SettingsCell.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(NativeCell), "", BindingMode.TwoWay);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// No View is assigned here, so the cell has no content of its own.
        /// </summary>
        public NativeCell()
        {
        }
    }
}
