/*
 * Base model for file-style form fields; it adds no settings of its own to FormComponent.
 */
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormFilePickerComponent : FormComponent
    {

    }
}
