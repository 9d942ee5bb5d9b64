/*
 * Signature capture model that shares the file picker's settings and adds none.
 */
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormSignatureComponent : FormFilePickerComponent
    {

    }
}
