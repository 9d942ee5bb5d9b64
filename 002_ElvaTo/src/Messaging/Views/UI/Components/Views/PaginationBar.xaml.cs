/*
 * A pagination control that stores a zero-based PageIndex and a PageCount as bindable properties.
 * The user changes pages with first, previous, next and last buttons, or by typing a page number.
 * Every PageIndex change, whether from a button, the entry or a binding, runs through one static
 * callback. That callback raises PageChanged, refreshes the one-based CurrPage text and sets
 * whether the previous and next buttons are enabled.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaginationBar : ContentView
    {
        public event EventHandler<int> PageChanged;

        /// <summary>
        /// The binding is TwoWay, so page moves made inside the bar flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty PageIndexProperty = BindableProperty.Create("PageIndex", typeof(int), typeof(PaginationBar), 0, BindingMode.TwoWay, propertyChanged: PageIndex_Changed);
        public static readonly BindableProperty PageCountProperty = BindableProperty.Create("PageCount", typeof(int), typeof(PaginationBar), 0, BindingMode.OneWay, propertyChanged: PageCount_Changed);

        private static void PageCount_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            var bar = bindable as PaginationBar;
            if (bar == null)
            {
                return;
            }

            // TotalPages is computed from PageCount, so its binding only refreshes when it is
            // notified here.
            bar.OnPropertyChanged("TotalPages");
        }

        private static void PageIndex_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            var bar = bindable as PaginationBar;
            if (bar == null)
            {
                return;
            }

            // Handlers receive the new zero-based index.
            bar.PageChanged?.Invoke(bar, (int)newValue);
            bar.OnPropertyChanged("CurrPage");
            bar.prevButton.IsEnabled = bar.PageIndex > 0;
            // For example, with PageCount 5 and index 4, next is disabled; with PageCount 0, both
            // buttons end up disabled.
            bar.nextButton.IsEnabled = bar.PageIndex < bar.PageCount - 1;
        }

        public int PageIndex
        {
            get => (int)GetValue(PageIndexProperty);
            set => SetValue(PageIndexProperty, value);
        }

        public int PageCount
        {
            get => (int)GetValue(PageCountProperty);
            set => SetValue(PageCountProperty, value);
        }

        public string CurrPage
        {
            get => (PageIndex + 1).ToString();
            set
            {
                // Non-numeric text is ignored, and parsed values are not clamped here.
                if (int.TryParse(value, out int newValue))
                {
                    PageIndex = newValue - 1;
                }
            }
        }

        public string TotalPages => $"/ {PageCount}";

        public PaginationBar()
        {
            InitializeComponent();
        }

        private void FirstPage_Clicked(object sender, EventArgs e)
        {
            PageIndex = 0;
        }

        private void PrevPage_Clicked(object sender, EventArgs e)
        {
            if (PageIndex > 0)
            {
                PageIndex--;
            }
        }

        private void ValueEntry_OnCompleted(object sender, EventArgs e)
        {
            var text = (sender as InputView)?.Text;
            // An empty or blank entry resets to the first page.
            if (string.IsNullOrWhiteSpace(text))
            {
                PageIndex = 0;
                return;
            }

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                // For example, "7.6" with PageCount 5 rounds to 8 and is clamped to page 5, so the
                // index is 4; "0" or a negative number gives index 0.
                var newPage = (int)Math.Round(result);
                PageIndex = Math.Max(1, Math.Min(PageCount, newPage)) - 1;
            }
        }

        private void NextPage_Clicked(object sender, EventArgs e)
        {
            if (PageIndex < PageCount - 1)
            {
                PageIndex++;
            }
        }

        private void LastPage_Clicked(object sender, EventArgs e)
        {
            PageIndex = PageCount - 1;
        }
    }
}
