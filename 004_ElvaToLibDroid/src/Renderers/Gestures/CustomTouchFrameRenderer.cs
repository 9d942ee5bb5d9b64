/*
 * Turns raw Android touch input on a Frame into tap, double-tap, long-press and swipe callbacks on
 * the Forms element. The renderer owns a GestureDetector whose listener is a GestureListener built
 * around the renderer itself, so recognized gestures return to the IGestureListener methods here.
 * Those methods forward to the TouchSupportFrame. Touch and generic-motion handlers are attached
 * and detached as elements change.
 */
using Android.Content;
using Android.Views;
using ElvaTo.Helpers.Gestures;
using ElvaTo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
namespace ElvaTo.Lib.Droid.Renderers.Gestures {
	public class CustomTouchFrameRenderer : FrameRenderer, IGestureListener {
		public CustomTouchFrameRenderer(Context context) : base(context) {
			// The listener gets this renderer as its IGestureListener, so gestures the detector
			// recognizes come back to the On... methods below.
			_listener = new GestureListener(this);
			_detector = new GestureDetector(context, _listener);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Frame> e) {
			base.OnElementChanged(e);
			// Stays null when the element is a plain Frame rather than a TouchSupportFrame; the
			// forwarding methods below assume it is set.
			_touchFrame = Element as TouchSupportFrame;

			if (e.OldElement != null) {
				// Detaching from the old element before attaching for the new one leaves exactly
				// one subscription when elements are swapped.
				this.GenericMotion -= this.HandleGenericMotion;
				this.Touch -= this.HandleTouch;
			}

			if (e.NewElement != null) {
				this.GenericMotion += this.HandleGenericMotion;
				this.Touch += this.HandleTouch;
			}
		}

		private void HandleTouch(object sender, TouchEventArgs e) {
			this._detector.OnTouchEvent(e.Event);
			// Besides going through the detector, the Up action is passed straight to the
			// listener's HandleUpEvent.
			if (e.Event.Action == MotionEventActions.Up) {
				this._listener?.HandleUpEvent(e.Event);
			}
		}

		private void HandleGenericMotion(object sender, GenericMotionEventArgs e) {
			this._detector.OnTouchEvent(e.Event);
		}

		public void OnLongPress() {
			this._touchFrame.OnLongPress();
		}

		public void OnTapped() {
			this._touchFrame.OnTapped();
		}

		public void OnSwipedLeft() {
			this._touchFrame.OnSwipedLeft();
		}

		public void OnSwipedRight() {
			this._touchFrame.OnSwipedRight();
		}

		public void OnDoupleTapped() {
			this._touchFrame.OnDoupleTapped();
		}
		#region Fields

		private readonly GestureListener _listener;
		private readonly GestureDetector _detector;
		private TouchSupportFrame _touchFrame;

		#endregion
	}
}
