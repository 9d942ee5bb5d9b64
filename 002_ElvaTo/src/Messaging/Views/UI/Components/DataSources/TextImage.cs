/*
 * Holds one button entry whose text, value, image and color map to JSON. It is tied to its owning
 * ButtonsDataSource by a weak reference, so it does not keep the source alive. LoadImage passes
 * only Image, not Color, to the source's Parent at the requested size.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElvaTo.CustomControls;

namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    public class TextImage:INotifyPropertyChanged
    {
        private System.WeakReference<ButtonsDataSource> _parentRef;
        [JsonIgnore]
        public ButtonsDataSource Parent
        {
            get => _parentRef?.TryGetTarget(out var x) == true ? x : null;
            set => _parentRef = new System.WeakReference<ButtonsDataSource>(value);
        }
        //Transient
        [JsonIgnore]
        public object Tag { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("img")]
        public string Image { get; set; }
        [JsonProperty("col")]
        public string Color { get; set; }


        /// <summary>
        /// Width and height default to 512 and are passed unchanged to the component.
        /// </summary>
        public async Task LoadImage(DrabeLia imageView, int width=512, int height=512)
        {
            var component = Parent?.Parent;
            // If the source has been collected or has no Parent, the view is cleared instead.
            if (component != null)
                await component.LoadImage(imageView, Image, width, height);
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
