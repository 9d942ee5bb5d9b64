/*
 * Holds a JSON-bound list of text-image buttons and sets this source as the parent of each one.
 */
namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    using ElvaTo.Messaging.Views.UI.Components.Models;
    using Newtonsoft.Json;
    using System.Collections.ObjectModel;

    public class ButtonsDataSource : DataSource
    {
        [JsonProperty("items")]
        public ObservableCollection<TextImage> Items { get; set; } = new ObservableCollection<TextImage>();

        // ------------------------------------------------------------------------------------------------

        public void Initialize()
        {
            // Run this after deserialization. Items added to Items afterwards get no parent until
            // it runs again.
            foreach (var textImage in this.Items)
            {
                textImage.Parent = this;
            }
        }
    }
}
