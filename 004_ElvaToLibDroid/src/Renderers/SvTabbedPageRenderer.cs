/*
 * Colours the Material tab strip of an SvTabbedPage and tints its tab icons. The TabLayout is
 * taken as child 1 of the renderer's view group on the first "Renderer" property change. After
 * that, colours are reapplied when CurrentPage or the theme changes, and HideTabs shows or hides
 * the strip. Tinted icon resource ids are recorded so that RevertColoring can reset them to
 * Black01 when Parent changes or the renderer is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Google.Android.Material.Tabs;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Color = Xamarin.Forms.Color;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvTabbedPageRenderer : TabbedPageRenderer
    {
        /// <summary>
        /// This stays null until the first "Renderer" property change; the branches that use it run
        /// only once it is set.
        /// </summary>
        private TabLayout _layout;
        private SvTabbedPage _tabbedPage;
        private bool disposed;
        /// <summary>
        /// Holds the drawable resource ids tinted by the last UpdateColoring pass; it is cleared at
        /// the start of each pass and walked by RevertColoring.
        /// </summary>
        private List<int> updatedIcons = new List<int>();

        public SvTabbedPageRenderer(Context context) : base(context)
        {
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                RevertColoring();
                disposed = true;
                AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
            }
            base.Dispose(disposing);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            _tabbedPage = sender as SvTabbedPage;
            if (_layout != null && e.PropertyName == "Parent") {
                RevertColoring();
            }

            // Only the first "Renderer" change looks the strip up, since _layout stays set
            // afterwards.
            if (_layout == null && e.PropertyName == "Renderer") {
                _layout = (TabLayout)ViewGroup?.GetChildAt(1);
                UpdateColoring();
                UpdateTabsVisibility();
            } else if (_layout != null && e.PropertyName == "CurrentPage") {
                UpdateColoring();
            } else if (_layout != null && e.PropertyName == "HideTabs") {
                UpdateTabsVisibility();
            }
        }

        void AppHexColors_ThemeChanged(object sender, EventArgs e)
        {
            UpdateColoring();
        }

        private void UpdateTabsVisibility()
        {
            if (disposed) return;
            try {
                _layout.Visibility = _tabbedPage.HideTabs ? ViewStates.Gone : ViewStates.Visible;
            } catch {
                // we can't do much but don't let it crash
            }
        }

        void UpdateColoring()
        {
            if (disposed) return;
            try {
                // if tabs are not shown... do nothing
                if (_layout.Visibility != ViewStates.Visible) return;
                _layout.SetSelectedTabIndicatorColor(Xamarin.Forms.Color.FromHex(AppHexColors.Theme30).ToAndroid());
                // The first colour is for unselected tab text and the second for the selected tab.
                _layout.SetTabTextColors(Xamarin.Forms.Color.FromHex(AppHexColors.Black01).ToAndroid(), Xamarin.Forms.Color.FromHex(AppHexColors.Theme30).ToAndroid());
                _layout.SetBackgroundColor(Xamarin.Forms.Color.FromHex(AppHexColors.White10).ToAndroid());

                updatedIcons.Clear();
                for (int i = 0; i < Element.Children.Count; i++) {
                    Page child = Element.Children[i];
                    TabLayout.Tab tab = _layout.GetTabAt(i);
                    Page page = _tabbedPage.CurrentPage;
                    if (child.IconImageSource is FileImageSource fileImage && !string.IsNullOrEmpty(fileImage.File)) {
                        // The name is lower-cased and cut at the first dot, so "Tab_Home.png"
                        // becomes "tab_home", then looked up as a drawable in the app's package.
                        // An unknown name gives id 0; GetDrawable then throws, and the catch ends
                        // the pass.
                        var filename = ParseFilename(fileImage.File.ToLower());
                        var resourceID = Resources.GetIdentifier(filename, "drawable", Context.PackageName);
                        var id = Context.GetDrawable(resourceID);
                        // The current page's icon gets Theme30, and every other icon gets Black01.
                        tab.SetIcon(UpdateBitmap(id, page.Equals(child) ? Color.FromHex(AppHexColors.Theme30) : Color.FromHex(AppHexColors.Black01)));
                        updatedIcons.Add(resourceID);
                    }
                    // Keeps SelectedItem in line with the tab that the strip shows as selected.
                    _tabbedPage.SelectedItem = _tabbedPage.Children[_layout.SelectedTabPosition];
                }
            } catch {
                // we can't do much but don't let it crash
            }
        }

        void RevertColoring()
        {
            try {
                // Each recorded resource is fetched again and tinted Black01. disposed is not
                // checked here, so this also runs from Dispose.
                foreach (int resourceID in updatedIcons) {
                    var id = Context.GetDrawable(resourceID);
                    UpdateBitmap(id, Color.FromHex(AppHexColors.Black01));
                }
            } catch {
                // we can't do much but don't let it crash
            }
        }

        protected override void SetTabIconImageSource(TabLayout.Tab tab, Android.Graphics.Drawables.Drawable icon)
        {
            base.SetTabIconImageSource(tab, icon);
            // At setup, the tab at position 0 gets Theme30 and all others get Black01;
            // UpdateColoring later tints by the actual current page.
            tab.SetIcon(UpdateBitmap(icon, tab.Position == 0 ? Color.FromHex(AppHexColors.Theme30) : Color.FromHex(AppHexColors.Black01)));
        }

        private Android.Graphics.Drawables.Drawable UpdateBitmap(Android.Graphics.Drawables.Drawable icon, Color color)
        {
            // LightingColorFilter multiplies each RGB channel by the colour and then adds the
            // colour again, clamped to 255. So a channel value of 0 gives 0 whatever the source,
            // and 255 gives 255. It ignores alpha, so the icon's alpha is set from the colour's
            // alpha byte.
            icon.SetColorFilter(new LightingColorFilter(color.ToAndroid(), color.ToAndroid()));
            icon.Alpha = color.ToAndroid().A;
            return icon;
        }

        private string ParseFilename(string filename)
        {
            // Cuts at the first dot, so "icon.dark.png" becomes "icon".
            if (filename.Contains(".")) {
                filename = filename.Substring(0, filename.IndexOf('.'));
            }
            return filename;
        }
    }
}
