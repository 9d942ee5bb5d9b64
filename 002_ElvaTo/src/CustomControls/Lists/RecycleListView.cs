using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;

using Net.Shared.Helpers;

namespace ElvaTo.CustomControls.Lists
{
    public class RecycleListView : ListView
    {
        public bool AutoSize { get; set; } = false;   // will auto-size to fit all items in list view

        private Dictionary<View, double> viewHeights = new Dictionary<View, double>();   // when using AutoSize this hash keeps cells and heights

        public RecycleListView()    
            : base(ListViewCachingStrategy.RecycleElement)
        {
            // Set some default values.  These can be overriden for each instance by container itself.
            this.BackgroundColor = Color.FromHex(ElvaTo.Helpers.AppHexColors.Pearl09);
            this.SeparatorColor = Color.FromHex(ElvaTo.Helpers.AppHexColors.LightGrey08);
        }

        // need to clear out the height hash if we get a new source as some of the cells may be new
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Stale entries from the previous source would otherwise keep inflating the total.
            viewHeights.Clear();
        }

        /// <summary>
        /// Called by custom cells using SupportAutoSizeProperty attached property.
        /// Needed for ListViews in effort to resize them
        /// </summary>
        public void SpecifyCellHeight(View cell, double height)
        {
            // Cells report heights whether or not AutoSize is on; ignoring them here keeps the
            // hash empty and leaves HeightRequest untouched.
            if (!AutoSize) return;

            try
            {
                // Keyed by view, so a recycled cell that reports again replaces its old height
                // instead of adding a second entry.
                viewHeights[cell] = height;
                // The sum covers every entry ever reported since the last clear, so it is only
                // accurate while keys are the visible cell views. Count / 2 adds half a unit per
                // row in integer division, e.g. 5 rows of 44 give 220 + 2 = 222.
                double total = viewHeights.Values.Sum() + (viewHeights.Values.Count / 2);
                if (this.Header is VisualElement header)
                    total += header.Height;
                if (this.Footer is VisualElement footer)
                    total += footer.Height;
                // The 40 floor keeps an empty or not yet measured list from collapsing to zero
                // height.
                HeightRequest = Math.Max(40, total);
            }
            catch (Exception ex)
            {
                Messager.LogError("[MODEUI]", $"Unable to auto-size listview: {ex.Message}");
            }
        }

        public static readonly BindableProperty SupportAutoSizeProperty =
            BindableProperty.CreateAttached("SupportAutoSize", typeof(bool), typeof(RecycleListView), false, propertyChanged: OnSupportAutoSizeChanged);

        public static bool GetSupportAutoSize(BindableObject view)
        {
            return (bool)view.GetValue(SupportAutoSizeProperty);
        }

        public static void SetSupportAutoSize(BindableObject view, bool value)
        {
            view.SetValue(SupportAutoSizeProperty, value);
        }

        private static void OnSupportAutoSizeChanged(BindableObject bo, object oldValue, object newValue)
        {
            if (!(bo is View view))
                return;
            var vis = (bool)newValue;
            // Setting true twice subscribes twice, so the handler would then run twice per size
            // change.
            if (vis)
                view.SizeChanged += View_SizeChanged;
            else
                view.SizeChanged -= View_SizeChanged;
        }
        private static void View_SizeChanged(object sender, EventArgs e)
        {
            if (sender is View vv)
            {
                RecycleListView parentListView = ElvaTo.Core.Misc.FindParent<RecycleListView>(vv);
                if (parentListView == null || ! parentListView.AutoSize)                // not auto-sized so nothing to worry about
                    return;
                // Margins are added because Height excludes them, so the reported size is the
                // space the row takes up.
                parentListView?.SpecifyCellHeight(vv, vv.Height + vv.Margin.Top + vv.Margin.Bottom);
            }
        }
    }
}
