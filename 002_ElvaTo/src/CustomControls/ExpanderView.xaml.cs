/*
 * A tappable header that toggles an Expanded flag, calls the caller's expand or hide callback on
 * each change, and swaps its arrow image to match the new state.
 */
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Net.Shared.Property;

namespace ElvaTo.CustomControls {
    public partial class ExpanderView : ContentView {
        public ExpanderView(System.Action expand, System.Action hide) {
            // The view starts collapsed, and neither callback runs during construction because the
            // handler is attached only after this value is set.
            Expanded = new ValueProperty<bool>(false);

            InitializeComponent();

            Expanded.PropertyChanged += (sender, args) => {
                // Raising a change for ToolImage makes bindings read the getter again, and the
                // getter builds a fresh up or down arrow from Expanded.Value.
                OnPropertyChanged(nameof(ToolImage));
                if (Expanded.Value)
                    expand();
                else
                    hide();
            };

            // Each tap inverts the flag, and that change drives the handler above.
            TouchSupportFrameExpander.Tapped += (object sender, System.EventArgs args) => {
                Expanded.Value = !Expanded.Value;
            };

        }

        public ValueProperty<bool> Expanded { get; set; }

        public ImageSource ToolImage {
            get {
                return ImageHelper.FromEmbeddedResource(Expanded.Value
                    ? "ElvaTo.Resources.ArrowUp.png"
                    : "ElvaTo.Resources.ArrowDown.png");
            }
        }
    }
}
