/*
 * Composes the Garlatia screen state from three parts: a navigation view model that tracks the
 * selected location, a location view model that builds action tiles for it, and the warning text
 * set by the page. Each Navigated event and each InitializeAsync call refreshes the location view
 * model with the currently selected location. Both paths stop once the view model is disposed, and
 * both log errors instead of throwing.
 */
using System;
using Net.Shared.Property;
using Net.Shared.Helpers;
using ElvaTo.Helpers;
using ElvaTo.Garlatia.ActionTiles;
using System.Threading.Tasks;

namespace ElvaTo.Garlatia
{
    public class GarlatiaViewModel : NotifyProperty, IDisposable
    {
        bool disposed;

        public NavigationViewModel NavigationViewModel { get; private set; }
        public LocationViewModel CurrentLocationViewModel { get; private set; }
        public ValueProperty<string> WarningText { get; private set; }

        /// <summary>
        /// Passed to the tile factory so that tiles share one image cache; disposed together with
        /// this view model.
        /// </summary>
        ImageCacheManager _cacheManager = new ImageCacheManager();
        public GarlatiaViewModel()
        {
            this.CurrentLocationViewModel = new LocationViewModel(new ActionTilesFactory(_cacheManager));
            this.NavigationViewModel = new NavigationViewModel();
            this.WarningText = new ValueProperty<string>();
            this.NavigationViewModel.Navigated += NavigationViewModel_Navigated;
        }

        public async Task InitializeAsync()
        {
            try
            {
                if (disposed)
                    return;
                
                await this.CurrentLocationViewModel.RefreshAsync(this.NavigationViewModel.SelectedLocation);
            }
            catch (Exception exc)
            {
                Messager.LogError("[GARLATIA]", "Navigation error: " + exc.Message + " | " + exc.StackTrace);
            }
        }
        private async void NavigationViewModel_Navigated(object sender, WebServices.GeoServices.Models.GeoLocationModel e)
        {
            try
            {
                if (disposed)
                    return;

                await this.CurrentLocationViewModel.RefreshAsync(this.NavigationViewModel.SelectedLocation);
            }
            catch (Exception exc)
            {
                Messager.LogError("[GARLATIA]", "Navigation error: " + exc.Message + " | " + exc.StackTrace);
            }
        }

        public void Dispose()
        {
            // Set first so that a refresh starting during disposal returns early. The handler is
            // then detached before the child view models are disposed.
            disposed = true;

            this.NavigationViewModel.Navigated -= NavigationViewModel_Navigated;
            _cacheManager?.Dispose();

            this.CurrentLocationViewModel?.Dispose();
            this.NavigationViewModel?.Dispose();
        }
    }
}
