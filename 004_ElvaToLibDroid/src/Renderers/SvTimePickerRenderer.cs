using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvTimePickerRenderer : TimePickerRenderer
    {
        Android.App.TimePickerDialog _dialog;

        public SvTimePickerRenderer(Context context) : base(context) { }

        protected override Android.App.TimePickerDialog CreateTimePickerDialog(int hours, int minutes)
        {
            // The dialog is kept so Dispose can close it if it is still open.
            _dialog = base.CreateTimePickerDialog(hours, minutes);
            return _dialog;
        }

        protected override void Dispose(bool disposing)
        {
            // Android TimePicker is showing an AlertDialog when opened
            // Override ::Dispose method to close the open dialog to fix the memory leak

            if (_dialog != null && _dialog.IsShowing) {
                // The dialog is hidden rather than dismissed, and only while it is still showing.
                _dialog.Hide();
            }

            base.Dispose(disposing);
        }
    }
}
