/*
 * Image picker model with the same settings as the file picker.
 */
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormImagePickerComponent : FormFilePickerComponent
    {

    }
}
