/*
 * Shows short or long Android toasts with the given message, always using the application context.
 */
using Android.Widget;
using Net.Shared;
using Net.Shared.Interfaces;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class ToastService : global::ElvaTo.Interfaces.IToastService
    {
        public void LongToast(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortToast(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
