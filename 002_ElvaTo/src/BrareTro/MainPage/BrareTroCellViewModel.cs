/*
 * Holds the display state of one server tile as observable values: alias, a "username@hostname"
 * line, icon, error text and loading and placeholder flags. A caller brackets a load with
 * InitLoading and then StopLoading. The PropertyChanged handler keeps the placeholder the inverse
 * of the loading indicator. StopLoading clears the indicator, stores the failure text and swaps
 * the icon to a warning when the load failed.
 */
using static ElvaTo.Helpers.AppHexColors;
using Net.Shared.Property;
using System.ComponentModel;
using ElvaTo.Resources;
using ElvaTo.Models;
using Xamarin.Forms;

namespace ElvaTo.BrareTro.MainPage
{
    public class BrareTroCellViewModel
    {
        public Color StartGradientColor => Color.FromHex(MediumGrey06);
        public Color EndGradientColor => Color.FromHex(DarkGrey05);

        public ValueProperty<string> Error { get; set; }
        public ValueProperty<string> Alias { get; set; }
        public ValueProperty<string> Host { get; set; }

        public string EndPoint { get; set; }
        public ValueProperty<ImageSource> Icon { get; set; }
        public ValueProperty<bool> LoadingIndicatorVisible { get; set; }
        public ValueProperty<bool> PlaceHolderVisible { get; set; }

        public BrareTroCellViewModel(TaldaTec server)
        {
            Error = new ValueProperty<string>("");
            PlaceHolderVisible = new ValueProperty<bool>(true);
            LoadingIndicatorVisible = new ValueProperty<bool>(false);
            Icon = new ValueProperty<ImageSource>(ImageSource.FromResource("ElvaTo.Resources.BRARETRO_LABEL.png"));
            Alias = new ValueProperty<string>(server.Alias);
            Host = new ValueProperty<string>($"{server.Username}@{server.Hostname}");
            // Unlike Host, EndPoint holds only the hostname, without the username.
            EndPoint = server.Hostname;

            // Subscribed after every property exists, because the handler writes
            // PlaceHolderVisible; the initial values (placeholder true, loading false) already
            // agree, so no call is needed here.
            LoadingIndicatorVisible.PropertyChanged += LoadingIndicatorVisible_PropertyChanged;
        }

        void LoadingIndicatorVisible_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PlaceHolderVisible.Value = !LoadingIndicatorVisible.Value;
        }

        public void InitLoading()
        {
            LoadingIndicatorVisible.Value = true;
        }

        public void StopLoading(bool successfull, string failureReason = "")
        {
            // On success the default empty reason overwrites any error left from an earlier failed
            // load.
            Error.Value = failureReason;
            LoadingIndicatorVisible.Value = false;
            Icon.Value = ImageSource.FromResource(
                successfull
                    ? "ElvaTo.Resources.BRARETRO_LABEL.png"
                    : "ElvaTo.Resources.warning.png");
        }
    }
}
