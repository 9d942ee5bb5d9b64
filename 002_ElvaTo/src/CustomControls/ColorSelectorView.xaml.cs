/*
 * Builds a wrapping palette with one tappable 40x40 swatch for each entry in
 * UserColorConverter.DefaultColors, and exposes the chosen color through the bindable
 * SelectedColor. Tapping a swatch runs a command that receives that swatch's color and stores it
 * in SelectedColor. Each swatch sits in a padded wrapper whose background is bound back to
 * SelectedColor through a converter that gets the swatch color as its parameter, with a blue true
 * value and a transparent false value, so the padding acts as the selection frame.
 */
using ElvaTo.Core.Converters;
using System;
using Xamarin.Forms;

namespace ElvaTo.CustomControls {
    public partial class ColorSelectorView : WrapLayout {
        /// <summary>
        /// Until a swatch is tapped, the selection is the first default color, so the first swatch
        /// starts highlighted.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(ColorSelectorView), UserColorConverter.DefaultColors[0], BindingMode.OneWay);

        public Color SelectedColor {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ColorSelectorView() {
            foreach (var color in UserColorConverter.DefaultColors) {
                var cv = new ContentView { Padding = 5 };
                cv.Content = new BoxView {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = color,
                    GestureRecognizers = {
                        new TapGestureRecognizer {
                            Command = new Command(ColorSelectedCommand_Execute),
                            CommandParameter = color
                        }
                    }
                };
                // The binding's Source is the control itself rather than the wrapper's binding
                // context, so each frame follows this view's SelectedColor.
                cv.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedColor") {
                    Mode = BindingMode.OneWay,
                    Converter = new IsEqualToParamConverter {
                        TrueValue = Color.FromRgba(3, 169, 244, 255),
                        FalseValue = Color.Transparent
                    },
                    ConverterParameter = color,
                    Source = this
                });
                Children.Add(cv);
            }

            InitializeComponent();
        }

        private void ColorSelectedCommand_Execute(object obj) {
            // If the command parameter is not a Color, the selection falls back to the first
            // default color instead of failing.
            SelectedColor = obj is Color color ? color : UserColorConverter.DefaultColors[0];
        }
    }
}
