/*
 * A Xamarin.Forms page that shows the browsing list and swaps its toolbar between a normal set and
 * a selection-mode set. It listens to the view model's SelectionMode property and rebuilds the
 * toolbar on every change. Each toolbar action calls straight into the view model. It also
 * intercepts the back button to leave selection mode, forwards appear and disappear calls to its
 * content view, and re-reads bookmark state whenever it appears. Dispose removes the SelectionMode
 * subscription made in the constructor.
 */
using System;
using System.ComponentModel;
using ElvaTo.Browsing.View;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.Browsing.Page
{
    public class BrowsingPage : RootPage, IDisposable
    {
        public BrowsingListViewModel ViewModel;

        public BrowsingPage(BrowsingListViewModel vm)
        {
            ViewModel = vm;

            // Android gets an empty icon source and other platforms get browsing.png.
            IconImageSource = Device.RuntimePlatform == "Android" ? "" : "browsing.png";
            Title = AppResources.TitleBrowsing;

            // The page starts outside selection mode, so it begins with the base toolbar.
            SetBaseToolbarItems();

            // This handler is the only thing that switches the toolbar; Dispose removes it again.
            ViewModel.SelectionMode.PropertyChanged += SelectionMode_PropertyChanged;
            
            Content = new BrowsingContentView(ViewModel);
        }

        /// <summary>
        /// Runs on any property change of SelectionMode, so the toolbar is fully rebuilt each time
        /// and its current value is read.
        /// </summary>
        private void SelectionMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ViewModel.SelectionMode.Value)
            {
                SetSelectionModeToolbarItems();
                return;
            }
            
            SetBaseToolbarItems();
        }

        private void SetBaseToolbarItems()
        {
            // Clearing first keeps the base set and the selection set from stacking up.
            ToolbarItems.Clear();

            // The base toolbar holds a single item that enters selection mode; its icon follows
            // the light or dark app theme.
            ToolbarItems.Add(
                new ToolbarItem(AppResources.ButtonSelect, string.Empty, () =>
                {
                    ViewModel.EnterSelectionMode();
                }).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty, "ToolbarSelection.png", "ToolbarSelection_dark.png"));
        }

        private void SetSelectionModeToolbarItems()
        {
            ToolbarItems.Clear();

            // iPhone gets a compact toolbar: a toggle to leave selection mode plus a "..." item
            // that opens the view model's action sheet with the same bulk actions.
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
            {
                ToolbarItems.Add(
                    new ToolbarItem(AppResources.ButtonSelect, string.Empty, () =>
                    {
                        ViewModel.ExitSelectionMode();
                    }).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty, "ToolbarSelection.png", "ToolbarSelection_dark.png"));

                ToolbarItems.Add(
                    new ToolbarItem("...", string.Empty, async () =>
                    {
                        await ViewModel.CallSecondaryMenu();
                    }));
            }
            else
            {
                // All other platforms put the bulk actions in the secondary toolbar menu and keep
                // only the exit toggle as a primary item.
                ToolbarItems.Add(new ToolbarItem(
                    AppResources.ButtonSelectAll, string.Empty, () =>
                    {
                        ViewModel.Select(true);
                    }, ToolbarItemOrder.Secondary));

                ToolbarItems.Add(new ToolbarItem(
                    AppResources.ButtonUnSelectAll, string.Empty, () =>
                    {
                        ViewModel.Select(false);
                    }, ToolbarItemOrder.Secondary));

                ToolbarItems.Add(
                    new ToolbarItem(AppResources.ButtonFavorite, string.Empty, async () =>
                    {
                        await ViewModel.AddToFavorites();
                    }, ToolbarItemOrder.Secondary).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty,
                        "Favorite.png", "Favorite_dark.png"));

                ToolbarItems.Add(
                    new ToolbarItem(AppResources.ButtonUnfavorite, string.Empty, async () =>
                    {
                        await ViewModel.UnFavorite();
                    }, ToolbarItemOrder.Secondary).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty,
                        "Favorite1.png", "Favorite1_dark.png"));

                ToolbarItems.Add(
                    new ToolbarItem(AppResources.ButtonTrended, string.Empty, async () =>
                    {
                        await ViewModel.AddToTrended();
                    }, ToolbarItemOrder.Secondary).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty,
                        "ToolbarTrend.png", "ToolbarTrend_dark.png"));

                ToolbarItems.Add(
                    new ToolbarItem(AppResources.ButtonUntrended, string.Empty, async () =>
                    {
                        await ViewModel.RemoveFromTrended();
                    }, ToolbarItemOrder.Secondary).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty,
                        "ToolbarScale.png", "ToolbarScale_dark.png"));

                // This item uses the same label and icon as the base toolbar's enter item, so the
                // button seems to toggle in place.
                ToolbarItems.Add(
                    new ToolbarItem(AppResources.ButtonSelect, string.Empty, () =>
                    {
                        ViewModel.ExitSelectionMode();
                    }).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty, "ToolbarSelection.png", "ToolbarSelection_dark.png"));
            }
        }

        /// <summary>
        /// Returns true when this page handled the back press itself by leaving selection mode, and
        /// false to let normal back navigation go ahead.
        /// </summary>
        public override bool CancelBackButton()
        {
            try
            {
                if (ViewModel != null && ViewModel.SelectionMode.Value)
                {
                    ViewModel.ExitSelectionMode();
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // A failure is reported and still counts as handled, so back navigation does not
                // go ahead after an error.
                Net.Shared.Helpers.Messager.Error(ex);
                return true;
            }
        }

        /// <summary>
        /// async void because it overrides a lifecycle method; the content view is told first, then
        /// bookmark flags are re-read for the cells now shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            (Content as IDisappearable)?.OnAppearing();

            await ViewModel?.RefreshBookmarks();
        }

        protected override void OnDisappearing()
        {
            (Content as IDisappearable)?.OnDisappearing();

            base.OnDisappearing();
        }

        public override void Dispose()
        {
            // Removes the subscription added in the constructor before the base class disposes the
            // page.
            ViewModel.SelectionMode.PropertyChanged -= SelectionMode_PropertyChanged;
            base.Dispose();
        }
    }
}
