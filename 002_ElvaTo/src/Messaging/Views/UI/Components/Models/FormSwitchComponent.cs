/*
 * Switch model that reuses the checkbox settings without adding any.
 */
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormSwitchComponent : FormCheckBoxComponent
    {

    }
}
