/*
 * Builds a settings-style table of the status object set as this view's binding context. Each time
 * the binding context changes, RefreshServerCapabilities rebuilds one section from scratch. The
 * section first gets a row for each runtime property that has a non-blank Description attribute
 * and currently holds a bool. It then gets a FeatureStatusCell for each feature whose resource key
 * resolves to non-blank text. The rows' binding contexts are cleared before the new root replaces
 * the old one.
 */
using System;
using System.Reflection;

using ElvaTo.Core;
using ElvaTo.Core.Converters;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Models;

using Xamarin.Forms;

namespace ElvaTo.Accounts.EditAccount
{
    public class ServerCapabilitiesView : ContentView
    {
        /// <summary>
        /// Defaults to the localized server-capabilities title; the change callback has an empty
        /// body, so changes are only stored.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header",
            typeof(string), typeof(ServerCapabilitiesView), ElvaTo.Resources.AppResources.TitleServerCapabilities, BindingMode.OneWay, null, OnHeaderChanged);
        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
        private static void OnHeaderChanged(BindableObject sender, object oldvalue, object newvalue)
        {
        }


        public ServerCapabilitiesView()
        {
            // RefreshServerCapabilities casts Content back to SvTableView and returns early if it
            // is anything else, so replacing this content switches the refresh off.
            Content = new SvTableView() { Intent = TableIntent.Settings, Root = new TableRoot() };
        }

        public void Cleanup()
        {
            // With the context null, the refresh below leaves only an empty titled section and
            // detaches the old rows from the status object.
            BindingContext = null;
            RefreshServerCapabilities();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            RefreshServerCapabilities();
        }

        public void RefreshServerCapabilities()
        {
            var root = Content as SvTableView;
            if (root == null)
                return;

            // The section is created even when the binding context is not a ServerStatus, so the
            // table then shows its title with no rows.
            var table = new TableSection(ElvaTo.Resources.AppResources.ButtonStatus);

            // caps
            ServerStatus status = BindingContext as ServerStatus;
            if (status != null)
            {
                // Reflection runs on the runtime type, so properties added by a subclass of
                // ServerStatus are listed too.
                foreach (PropertyInfo item in status.GetType().GetRuntimeProperties())
                {
                    DescriptionAttribute myAttribute = item.GetCustomAttribute<DescriptionAttribute>();
                    if (myAttribute != null)
                    {
                        string descr = myAttribute.Description;
                        object val = item.GetValue(status);
                        // The value is read only to check its type. A non-bool property, or one
                        // whose value is null, gets no row even with a description. The row itself
                        // reads the value later through its binding.
                        if (!string.IsNullOrWhiteSpace(descr) && val is Boolean)
                        {
                            var item2 = AddItem(myAttribute.Description, item.Name);
                            // The cell's binding context resolves the path that AddItem bound to
                            // the property name, and its child views inherit it.
                            item2.BindingContext = status;
                            table.Add(item2);
                        }
                    }
                }

                // features
                foreach (FeatureStatus feat in status.Features)
                    if (!string.IsNullOrWhiteSpace(ElvaTo.Resources.AppResources.ResourceManager.GetString(feat.ResourceKey, ElvaTo.Resources.AppResources.Culture)))
                        table.Add(new FeatureStatusCell(feat));
            }

            // cleanup prior entries
            if (root.Root != null)
            {
                // Old sections and cells lose their binding contexts, so the replaced rows stop
                // holding and following the previous status object.
                foreach (var item in root.Root)
                {
                    foreach (var item2 in item)
                        item2.BindingContext = null;
                    item.BindingContext = null;
                }
            }

            root.Root = new TableRoot() { table };
        }

        /// <summary>
        /// Returns a row with the label and two icons bound to the same boolean path. The check
        /// icon shows when the value is true and the close icon when Converter.IsFalse turns it
        /// true. For example, a property that is false hides the check icon and shows the close
        /// icon.
        /// </summary>
        static private ViewCell AddItem(string descr, string bindingPath)
        {
            var ret = new ViewCell();
            var grid = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(new Label
            {
                Text = descr,
                TextColor = Color.FromHex(AppHexColors.White10),
                HorizontalOptions = LayoutOptions.StartAndExpand,
            });
            grid.Children.Add(new DrabeLia()
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20,
                HeightRequest = 20,
                EmbeddedSource = "ElvaTo.Resources.check.png",
            }.Bind(IsVisibleProperty, new Binding(bindingPath)));
            grid.Children.Add(new DrabeLia()
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20,
                HeightRequest = 20,
                EmbeddedSource = "ElvaTo.Resources.close.png",
            }.Bind(IsVisibleProperty, new Binding(bindingPath) { Converter = Converter.IsFalse }));
            ret.View = grid;
            return ret;
        }
    }
}
