/*
 * A date-only picker model that inherits all date-time picker settings unchanged.
 */
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class FormDatePickerComponent : FormDateTimePickerComponent
    {
   

    }
}
