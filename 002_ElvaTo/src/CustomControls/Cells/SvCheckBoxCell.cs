/*
 * Checkbox settings row whose child is an image showing a yes or an unset picture for the On
 * value. Tapping the row toggles On instead of focusing the child, and each change swaps the
 * picture and raises ValueChanged.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace ElvaTo.CustomControls.Cells
{
    public class SvCheckBoxCell : SettingsCell
    {
        private DrabeLia _checkBoxView;

        /// <summary>
        /// The change callback runs only when the stored value actually differs, and it passes the
        /// new value to OnValueChanged.
        /// </summary>
        public static readonly BindableProperty OnProperty =
            BindableProperty.Create(nameof(On), typeof(bool), typeof(SvCheckBoxCell), false, BindingMode.TwoWay,
               propertyChanged: (b, o, n) =>
               {
                    ((SvCheckBoxCell)b).OnValueChanged((bool)n);
               });

        public event Action<bool> ValueChanged;

        private void OnValueChanged(bool value)
        {
            try
            {
                if (_checkBoxView != null)
                {
                    _checkBoxView.EmbeddedSource = (value ? "ElvaTo.Resources.Yes.png" : "ElvaTo.Resources.Unset.png");
                }

                ValueChanged?.Invoke(value);
            }
            catch (Exception ex)
            {
                // Errors from the picture swap or from a ValueChanged handler are reported and
                // swallowed, so setting On does not throw.
                Net.Shared.Helpers.Messager.Error(ex);
            }
        }

        public bool On
        {
            get { return (bool)GetValue(OnProperty); }
            set { SetValue(OnProperty, value); }
        }

        protected override View CreateView()
        {
            // Called from the base constructor while On still holds its default false, so the
            // picture always starts as unset. End alignment keeps the image at the right, because
            // InitCell does not stretch End-aligned children.
            _checkBoxView = new DrabeLia()
            {
                AutomationId = "SvCheckBox",
                Aspect = Aspect.AspectFit,
                HeightRequest = 48,
                WidthRequest = 48,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                EmbeddedSource = (On ? "ElvaTo.Resources.Yes.png" : "ElvaTo.Resources.Unset.png")
            };

            return _checkBoxView;
        }

        /// <summary>
        /// Click event 
        /// </summary>
        protected override void OnTapped()
        {
            // Overrides the base focus behaviour: each tap flips the value, which always triggers
            // the change callback.
            On = !On;
        }
    }
}
