/*
 * Component model with no settings of its own beyond the Component base.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class SeparatorComponent : Component
    {
    }
}
