/*
 * Restyles the Android rows of a Xamarin.Forms TableView. A row whose cell is exactly a TextCell
 * is collapsed when its text is empty, and is then recoloured: the row background, a header
 * TextView found at a fixed child path, and the separator view. Any other cell comes back exactly
 * as the base renderer built it. If anything throws, the error is logged and a freshly built base
 * row is returned without styling.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using Orientation = Android.Widget.Orientation;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class CustomTableViewModelRenderer : TableViewModelRenderer
    {
        private Xamarin.Forms.Color _viewbackground;
        public CustomTableViewModelRenderer(Context context, Android.Widget.ListView listView, TableView view) : base(context, listView, view)
        {
            _viewbackground = view.BackgroundColor;
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            try {

                Android.Views.View view = base.GetView(position, convertView, parent);
                Cell formsCell = GetCellForPosition(position);
                // The exact type test also excludes subclasses of TextCell, so their rows pass
                // through untouched.
                if (formsCell == null || formsCell.GetType() != typeof(TextCell))
                    return view;

                // An empty or null Text hides the row and zeroes its minimum height and padding so
                // it takes no space; the styling below still runs on the hidden row.
                if (string.IsNullOrEmpty((formsCell as TextCell).Text) && view != null) { 
                    view.Visibility = Android.Views.ViewStates.Gone;
                    view.SetMinimumHeight(0);
                    view.SetPadding(0, 0, 0, 0);
                    if (view is Android.Views.ViewGroup vg) {
                        // Children are read lazily by index, from 0 to ChildCount - 1.
                        var views = Enumerable.Range(0, vg.ChildCount).Select(vg.GetChildAt);
                        foreach (Android.Views.View v in views) {
                            v.Visibility = Android.Views.ViewStates.Gone;
                        }
                    }
                }
                var mainframe = view as LinearLayout;
                if (mainframe != null) mainframe.SetBackgroundColor(Color.FromHex(AppHexColors.Pearl09).ToAndroid());
                // The expected layout is: the row's child 0 is a LinearLayout whose child 1 holds
                // the TextView at index 0. Any missing or differently typed step yields null and
                // skips that styling.
                var headertext = (mainframe?.GetChildAt(0) as LinearLayout)?.GetChildAt(1) as LinearLayout;
                var textView = headertext?.GetChildAt(0) as TextView;
                if (textView != null) textView.SetTextColor(Color.FromHex(AppHexColors.DarkGrey05).ToAndroid());
                if (textView != null) textView.SetTypeface(Typeface.Create("sans-serif-light", TypefaceStyle.Normal), TypefaceStyle.Normal);
                if (textView != null) textView.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
                if (textView != null) textView.SetAllCaps(true);
                var separator = mainframe?.GetChildAt(1);
                if (separator != null) separator.SetBackgroundColor(Color.FromHex(AppHexColors.Black01).ToAndroid());
                 return view;
            } catch (Exception e) {
                Net.Shared.Helpers.Messager.LogError("[SvTableView]", e, "Unexpected exception in CustomTableViewModelRenderer");
                return base.GetView(position, convertView, parent);
            }

        }
    }
}
