/*
 * Holds a key/value pair that Newtonsoft.Json reads and writes as "key" and "value", while Tag
 * stays out of JSON. The setters raise nothing, so listeners hear of changes only through
 * OnPropertyChanged.
 */
using System.ComponentModel;
using Newtonsoft.Json;
namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    public class BotParameter:INotifyPropertyChanged
    {
        [JsonIgnore]
        public object Tag { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged once per name given, in order; with no names it raises nothing.
        /// </summary>
        public void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
