/*
 * A Frame with no border, shadow, corner radius, padding or background of its own that turns
 * gesture notifications into bound commands and events. The public On... methods are the entry
 * points. Each one runs its matching ICommand and then raises its matching event. Every command
 * receives CommandParameter, or the frame itself when that is null. Each gesture checks its own
 * bool flag before doing any work.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElvaTo.Helpers.Gestures
{
    public class TouchSupportFrame : Frame
    {
        /// <summary>
        /// One flag per gesture. It is set before that gesture's command runs, and the method
        /// returns early while it is set. The finally block clears it on every exit path, including
        /// the early return.
        /// </summary>
        private bool longPressing;
        private bool tapping;
        private bool swipingLeft;
        private bool swipingRight;
        private bool doupleTapping;

        /// <summary>
        /// Clears Frame's default visual chrome so only the content is visible and touch handling
        /// is all the frame adds.
        /// </summary>
        public TouchSupportFrame()
        {
            CornerRadius = 0;
            BorderColor = Color.Transparent;
            BackgroundColor = Color.Transparent;
            HasShadow = false;
            Padding = 0d;
        }

        /// <summary>
        /// Bindable so XAML can supply the argument handed to every gesture command; it is OneWay
        /// and has no change callback.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object),
                typeof(TouchSupportFrame), null, BindingMode.OneWay, propertyChanged: null);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(TouchSupportFrame), null,
                BindingMode.OneWay, propertyChanged: null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand),
                typeof(TouchSupportFrame), null, BindingMode.OneWay, propertyChanged: null);

        public static readonly BindableProperty DoubleTapCommandProperty = BindableProperty.Create(
            nameof(DoubleTapCommand), typeof(ICommand), typeof(TouchSupportFrame), null, BindingMode.OneWay, null);

        public static readonly BindableProperty SwipeLeftCommandProperty = BindableProperty.Create(
            nameof(SwipeLeftCommand), typeof(ICommand), typeof(TouchSupportFrame), null, BindingMode.OneWay, null);

        public static readonly BindableProperty SwipeRightCommandProperty = BindableProperty.Create(
            nameof(SwipeRightCommand), typeof(ICommand), typeof(TouchSupportFrame), null, BindingMode.OneWay, null);

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        /// <summary>
        /// Each event fires after its command, with the frame as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler LongPress;
        public event EventHandler Tapped;
        public event EventHandler SwipedLeft;
        public event EventHandler SwipedRight;
        public event EventHandler DoupleTapped;

        public ICommand LongPressCommand
        {
            get => (ICommand)GetValue(LongPressCommandProperty);
            set => SetValue(LongPressCommandProperty, value);
        }

        public ICommand DoubleTapCommand
        {
            get => (ICommand)GetValue(DoubleTapCommandProperty);
            set => SetValue(DoubleTapCommandProperty, value);
        }

        public ICommand SwipeLeftCommand
        {
            get => (ICommand)GetValue(SwipeLeftCommandProperty);
            set => SetValue(SwipeLeftCommandProperty, value);
        }

        public ICommand SwipeRightCommand
        {
            get => (ICommand)GetValue(SwipeRightCommandProperty);
            set => SetValue(SwipeRightCommandProperty, value);
        }

        /// <summary>
        /// Command first, event second: if the command throws, the event is skipped, and the
        /// finally block still clears the flag.
        /// </summary>
        public void OnLongPress()
        {
            try
            {
                if (longPressing)
                    return;
                longPressing = true;
                // Falling back to the frame means the command argument is never null.
                LongPressCommand?.Execute(CommandParameter ?? this);
                LongPress?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                longPressing = false;
            }
        }

        /// <summary>
        /// Runs TapCommand and then Tapped, with the same flag handling as OnLongPress.
        /// </summary>
        public void OnTapped()
        {
            try
            {
                if (tapping)
                    return;
                tapping = true;
                TapCommand?.Execute(CommandParameter ?? this);
                Tapped?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                tapping = false;
            }
        }

        /// <summary>
        /// Runs SwipeLeftCommand and then SwipedLeft, guarded by swipingLeft.
        /// </summary>
        public void OnSwipedLeft()
        {
            try
            {
                if (swipingLeft)
                    return;
                swipingLeft = true;
                SwipeLeftCommand?.Execute(CommandParameter ?? this);
                SwipedLeft?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                swipingLeft = false;
            }
        }

        /// <summary>
        /// Runs SwipeRightCommand and then SwipedRight, guarded by swipingRight.
        /// </summary>
        public void OnSwipedRight()
        {
            try
            {
                if (swipingRight)
                    return;
                swipingRight = true;
                SwipeRightCommand?.Execute(CommandParameter ?? this);
                SwipedRight?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                swipingRight = false;
            }
        }

        /// <summary>
        /// DoubleTapCommand is paired with the DoupleTapped event and the doupleTapping flag, which
        /// all belong to the same gesture despite the different spelling.
        /// </summary>
        public void OnDoupleTapped()
        {
            try
            {
                if (doupleTapping)
                    return;
                doupleTapping = true;
                DoubleTapCommand?.Execute(CommandParameter ?? this);
                DoupleTapped?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                doupleTapping = false;
            }
        }
    }
}
