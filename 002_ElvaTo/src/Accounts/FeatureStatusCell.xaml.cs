/*
 * Shows one feature's localized description with an icon for its state, updating whenever the
 * feature reports a change to its Icon or Loading. Tapping the cell toasts the feature's error
 * text if there is one. Dispose unsubscribes from the feature and drops it.
 */
using System;
using System.ComponentModel;

using Net.Shared.Helpers;

using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Accounts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeatureStatusCell : Xamarin.Forms.ViewCell, IDisposable
    {
        private FeatureStatus _feature;

        public FeatureStatusCell(FeatureStatus feature)
        {
            _feature = feature ?? throw new ArgumentNullException(nameof(feature));
            // This must run before Refresh, which returns early while the named images from the
            // XAML are still null.
            InitializeComponent();
            _feature.PropertyChanged += Feature_PropertyChanged;

            descriptionLabel.Text = Resources.AppResources.ResourceManager.GetString(_feature.ResourceKey, Resources.AppResources.Culture);
            Refresh();

            Tapped += (sender, args) =>
            {
                // The null-conditional covers taps that arrive after Dispose has cleared the
                // feature.
                if (!string.IsNullOrEmpty(_feature?.Error))
                    Messager.Toast(_feature.Error);
            };
        }

        public void Dispose()
        {
            statusImage?.Dispose();
            if (_feature != null)
            {
                _feature.PropertyChanged -= Feature_PropertyChanged;
                _feature = null;
            }
        }

        private void Feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FeatureStatus.Icon) || e.PropertyName == nameof(FeatureStatus.Loading))
                Refresh();
        }

        private void Refresh()
        {
            try
            {
                // This guard also makes change events or calls that arrive after Dispose do
                // nothing.
                if (_feature == null || statusImage == null || loadingImage == null)
                    return;
                statusImage.IsVisible = !_feature.Loading;
                // Any Icon value other than Ok, Warning or Error sets the source to null, leaving
                // no picture.
                statusImage.EmbeddedSource = _feature.Icon == StatusInformation.Ok ? "ElvaTo.Resources.check.png"
                    : (_feature.Icon == StatusInformation.Warning ? "ElvaTo.Resources.warning.png"
                    : (_feature.Icon == StatusInformation.Error ? "ElvaTo.Resources.close.png"
                    : (string)null));
                loadingImage.IsVisible = _feature.Loading;
            }
            catch (Exception ex)
            {
                // Errors are logged as a warning rather than rethrown, because Refresh also runs
                // inside the feature's PropertyChanged handler.
                Messager.LogWarn("[STATUS]", "FeatureStatusCell: " + ex.Message);
            }
        }
    }
}
