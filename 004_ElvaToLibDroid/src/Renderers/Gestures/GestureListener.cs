/*
 * Turns Android gesture-detector callbacks into tap, double-tap, long-press and horizontal swipe
 * calls on an IGestureListener. DownPressed is set on each touch-down and cleared by the first
 * gesture reported, so each touch sequence yields at most one callback. The owner must feed raw
 * events to HandleUpEvent, where quick taps are detected on finger-up.
 */
using System;
using Android.Views;

using ElvaTo.Interfaces;

namespace ElvaTo.Lib.Droid.Renderers.Gestures
{
    /// <summary>
    /// Detects the Gestures and Taps of the Xamarin Standard Image Renderer
    /// </summary>
    public class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        /// <summary>
        /// Receives every recognised gesture.
        /// </summary>
        private readonly IGestureListener _listener;
        /// <summary>
        /// Set on OnDown and cleared by the first gesture reported, which keeps one touch from
        /// producing several callbacks.
        /// </summary>
        private bool DownPressed = false;
        /// <summary>
        /// Touch-down position, compared with the finger-up position in HandleUpEvent.
        /// </summary>
        private float touchDownX;
        private float touchDownY;

        /// <summary>
        /// Horizontal travel in pixels from the down event that counts as a swipe.
        /// </summary>
        private float SwipeSensitivity => 20;
        /// <summary>
        /// Maximum movement in pixels on each axis between down and up that still counts as a tap.
        /// </summary>
        private float TouchSensitivity => 10;

        public GestureListener(IGestureListener listener)
        {
            _listener = listener;
        }

        public override void OnLongPress(MotionEvent e)
        {
            DownPressed = false;
            _listener.OnLongPress();
            base.OnLongPress(e);
        }

        /// <summary>
        /// Reports a tap only if HandleUpEvent has not already reported this touch, which would
        /// have cleared DownPressed.
        /// </summary>
        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            if (DownPressed)
            {
                DownPressed = false;
                _listener.OnTapped();
            }
            
            return base.OnSingleTapConfirmed(e);
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            DownPressed = false;
            _listener.OnDoupleTapped();
            return base.OnDoubleTap(e);
        }

        /// <summary>
        /// Starts a new touch sequence and records its start point.
        /// </summary>
        public override bool OnDown(MotionEvent e)
        {
            DownPressed = true;
            touchDownX = e.GetX();
            touchDownY = e.GetY();
            return base.OnDown(e);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // e1 is the down event, so travel is measured from the first contact. For example,
            // down at x=100 and a move to 75 gives 25, which is over 20, so the swipe fires once.
            if (Java.Lang.Math.Abs(e1.GetX() - e2.GetX()) > SwipeSensitivity && DownPressed)
            {
                DownPressed = false;
                // distanceX is the previous X minus the current X, so a positive value means the
                // finger moved left.
                if (distanceX > 0) _listener.OnSwipedLeft();
                if (distanceX < 0) _listener.OnSwipedRight();
            }
            
            return base.OnScroll(e1, e2, distanceX, distanceY);
        }

        /// <summary>
        /// The detector doesn't call this; the owner must pass it each motion event, and only Up
        /// events are used.
        /// </summary>
        public void HandleUpEvent(MotionEvent e)
        {
            if (e.Action != MotionEventActions.Up)
            {
                return;
            }
            
            // A tap is reported when both axes moved less than 10 pixels. For example, down at
            // (50,50) and up at (55,58) counts. Clearing DownPressed keeps OnSingleTapConfirmed
            // from reporting it again.
            if (DownPressed && Java.Lang.Math.Abs(touchDownX - e.GetX()) < TouchSensitivity && Java.Lang.Math.Abs(touchDownY - e.GetY()) < TouchSensitivity)
            {
                DownPressed = false;
                _listener.OnTapped();
            }
        }
    }
}
