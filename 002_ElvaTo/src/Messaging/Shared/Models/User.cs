using Net.Shared.Property;
using Newtonsoft.Json;

namespace Messaging.Shared.Models
{
    /// <summary>
    /// A user of the messaging server, with the selection and access chosen for it in the UI.
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public string DisplayName { get; set; }

        [JsonIgnore]
        public string DisplayText => string.IsNullOrWhiteSpace(DisplayName) ? UserName : DisplayName;
        [JsonIgnore]
        public ValueProperty<bool> Selected { get; } = new ValueProperty<bool>(false);
        [JsonIgnore]
        public ValueProperty<PermissionLevels> SelectedAccess { get; } = new ValueProperty<PermissionLevels>(PermissionLevels.Read);
    }
}
