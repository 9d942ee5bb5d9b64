/*
 * Sets up process-wide state before any activity runs: it logs creation and termination, and
 * starts current-activity tracking so code outside an activity can find the visible one.
 */
using System;
using Android.App;
using Plugin.CurrentActivity;

namespace Garlatia.Droid
{
    [Application]
    public class MainApplication : Application
    {
        private const string Tag = "[MAINAPP]";

        public MainApplication()
        {
        }

        /// <summary>
        /// This handle-based constructor lets the Xamarin.Android runtime create the managed object
        /// for an existing Java instance.
        /// </summary>
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer)
            : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Android.Util.Log.Debug(Tag, "OnCreate.");
            CrossCurrentActivity.Current.Init(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            Android.Util.Log.Debug(Tag, "OnTerminate.");
        }
    }
}
