/*
 * Describes one list entry as JSON-mapped text, image, color and action fields. It links back to
 * its owning ListDataSource through a weak reference, so the entry does not keep the source alive.
 * Match filters entries by case-insensitive substring over the text fields. LoadImage goes through
 * that source's own Parent to load the entry's image or color into a view. The setters raise no
 * notifications, so callers fire PropertyChanged through OnPropertyChanged after changing values.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElvaTo.CustomControls;

namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    public class ListItem:INotifyPropertyChanged
    {
        private System.WeakReference<ListDataSource> _parentRef;
        [JsonIgnore]
        public ListDataSource Parent
        {
            // Yields null both when no parent was ever set and when the source has been
            // garbage-collected.
            get => _parentRef?.TryGetTarget(out var x) == true ? x : null;
            // Assigning null still creates a weak reference, whose target is null, so the getter
            // then returns null.
            set => _parentRef = new System.WeakReference<ListDataSource>(value);
        }
        //Transient
        [JsonIgnore]
        public object Tag { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("col")]
        public string Color { get; set; }
        [JsonProperty("img")]
        public string Image { get; set; }
        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }
        [JsonProperty("emphasis")]
        public string Emphasis { get; set; }
        [JsonProperty("remark")]
        public string Remark { get; set; }
        [JsonProperty("selected")]
        public int Selected { get; set; }
        [JsonProperty("action1")]
        public string Action1 { get; set; }
        [JsonProperty("action2")]
        public string Action2 { get; set; }
        [JsonProperty("action3")]
        public string Action3 { get; set; }

        public bool Match(string text)
        {
            // A null or empty filter matches every item.
            if (string.IsNullOrEmpty(text))
                return true;
            var keywords = text.ToLowerInvariant();
            // && binds tighter than ||, so each field is tested on its own, and null fields are
            // skipped. Example: "Bus" becomes "bus" and matches a Title of "City Bus".
            return !string.IsNullOrEmpty(Title) && Title.ToLowerInvariant().Contains(keywords) ||
                   !string.IsNullOrEmpty(Subtitle) && Subtitle.ToLowerInvariant().Contains(keywords) ||
                   !string.IsNullOrEmpty(Emphasis) && Emphasis.ToLowerInvariant().Contains(keywords) ||
                   !string.IsNullOrEmpty(Remark) && Remark.ToLowerInvariant().Contains(keywords);
        }

        public async Task LoadImage(DrabeLia imageView)
        {
            var component = Parent?.Parent;
            // Without a reachable component, the view is cleared and its IsVisible is left as it
            // was.
            if (component != null)
            {
                // The view is shown only when there is an image or a color to present.
                imageView.IsVisible = !string.IsNullOrEmpty(Image) || !string.IsNullOrEmpty(Color);
                await component.LoadImageOrColor(imageView, Image, Color);
            }
            else
                imageView.Clear();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
