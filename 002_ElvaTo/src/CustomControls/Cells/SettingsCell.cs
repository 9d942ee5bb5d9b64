/*
 * Builds a settings row as a horizontal stack holding an optional 32-point image, a text label and
 * a child view that is either passed in or created by a subclass, placed after the label. The
 * cell's Image, Label and IsVisible values reach the stacked views through bindings whose source
 * is the cell itself, so setting them on the cell updates the row. Disabling the cell raises a
 * change for Opacity, which the child's opacity is bound to, dimming the child to 0.3. Tapping the
 * row moves focus to the child, which the cell holds only through a weak reference.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using FFImageLoading.Forms;
using ElvaTo.Core;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Core.Converters;
using ElvaTo.Helpers;

namespace ElvaTo.CustomControls.Cells
{
    /// <summary>
    /// settings cell that wraps a nested view to show as part of a settings page
    /// </summary>
    public class SettingsCell : ViewCell
    {
        /// <summary>
        /// Defaults to true so the row is shown; InitCell binds the stack's IsVisible to this
        /// value.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(SvPickerCell), true, BindingMode.TwoWay);

        /// <summary>
        /// Slot for caller data; nothing in this class reads it.
        /// </summary>
        public object Tag { get; set; }

		/// <summary>
		/// true if this entire cell including children is visible, false otherwise
		/// </summary>
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// label visible for settings cell
        /// </summary>
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(SettingsCell), null, BindingMode.TwoWay);
        
		public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// opacity of the nested view, reduced when the cell is disabled
        /// </summary>
        public double Opacity
        {
            // Computed rather than stored, so it has no change notification of its own;
            // OnPropertyChanged raises one whenever IsEnabled changes.
            get
            {
                if (!IsEnabled)
                {
                    return 0.3;
                }

                return 1.0;
            }
        }

		/// <summary>
		/// image visible for settings cell
		/// </summary>
		public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(SettingsCell), null, BindingMode.TwoWay);

		public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Opacity depends on IsEnabled, so bindings on Opacity, such as the child's opacity,
            // must be told to re-read it; for example, IsEnabled false then yields 0.3.
            if (propertyName == nameof(IsEnabled))
            {
                OnPropertyChanged(nameof(Opacity));
            }
            base.OnPropertyChanged(propertyName);
        }

        internal StackLayout grid;
        /// <summary>
        /// Weak, so this field alone does not keep the child alive; the stack's children still hold
        /// it.
        /// </summary>
        private WeakReference<View> _childRef;

        public SettingsCell(View child)
        {
            InitCell(child);
        }

        /// <summary>
        /// Subclass path: the view comes from an overridden CreateView, which runs inside this
        /// constructor before the subclass constructor body.
        /// </summary>
        protected SettingsCell()
        {
            InitCell(CreateView());
        }

        /// <summary>
        /// The options callback can adjust the new child before InitCell reads its Title and
        /// HorizontalOptions and wraps it.
        /// </summary>
        protected SettingsCell(Action<View> options)
        {
            var child = CreateView();
            options?.Invoke(child);
            InitCell(child);
        }

        protected override void OnTapped()
        {
            // Focus is requested only while the child is still alive and not already focused.
            if (_childRef != null && _childRef.TryGetTarget(out View child) && child != null && !child.IsFocused)
            {
                child?.Focus();
            }
        }

        /// <summary>
        /// Returns null by default, but InitCell reads properties of the child, so a subclass that
        /// uses the protected constructors needs to return a view.
        /// </summary>
        protected virtual View CreateView() => null;

        /// <summary>
        /// Initialize the cell for the SettingsCell.
        /// </summary>
        private void InitCell(View child)
        {
            _childRef = new WeakReference<View>(child);

            // for picker set the choose text
            if (child is Picker pickerView)
            {
                Label = pickerView.Title;
            }

            // A child already aligned to End, such as a right-side checkbox, keeps that alignment;
            // any other child stretches to fill the remaining width.
            if (child.HorizontalOptions.Alignment != LayoutAlignment.End)
            {
                child.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            child.VerticalOptions = LayoutOptions.Center;
            child.Bind(Xamarin.Forms.VisualElement.OpacityProperty, nameof(Opacity), this, BindingMode.TwoWay);

            grid = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.FromHex(AppHexColors.White10),
                HeightRequest = 50,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Fill,
                Padding = new Xamarin.Forms.Thickness(5),
            };

            // The 32 by 32 image is shown only when the IsNotEmpty converter accepts Image, and
            // its source follows Image one-way.
            grid.Children.Add(new DrabeLia()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 32,
                    WidthRequest = 32
                }.Bind(Xamarin.Forms.VisualElement.IsVisibleProperty, "Image", this, converter: Converter.IsNotEmpty).Bind(CachedImage.SourceProperty, "Image", this, BindingMode.OneWay)
            );

            // The label takes the free width between the image and the child and wraps long text
            // by character.
            grid.Children.Add(new Label
                {
                    Margin = new Thickness(12, 0, 0, 0),
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.FromHex(AppHexColors.Shadow03)
                }.Bind(Xamarin.Forms.Label.TextProperty, $"{nameof(Label)}", this)
            );

            // Hiding the cell hides the whole stack, including image, label and child.
            grid.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding($"{nameof(IsVisible)}", source: this));
            grid.Children.Add(child);

            // important for the recyclelistview
            RecycleListView.SetSupportAutoSize(grid, true);

            View = grid;
        }

    }
}
