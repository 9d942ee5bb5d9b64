/*
 * File-picker form field adding nothing to FormFilePickerComponent.
 */
using Newtonsoft.Json;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormAudioPickerComponent: FormFilePickerComponent
    {
    }
}
