using System.Collections.Generic;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    /// <summary>
    /// Consecutive form fields of a page, shown together as one table.
    /// </summary>
    public class FormContainerComponent : Component
    {
        public List<FormComponent> Children { get; } = new List<FormComponent>();
    }
}
