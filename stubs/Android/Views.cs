// Stand-in: android.views and android.widget: views with ids, texts, images and touch.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Headsethook = 79,
        MediaPlayPause = 85,
        MediaStop = 86,
        MediaNext = 87,
        MediaPrevious = 88,
        MediaPlay = 126,
        MediaPause = 127,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public Drawable Background { get; private set; }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        /// <summary>
        /// As Xamarin's listener, a touch handler consumes the touch unless it clears Handled.
        /// </summary>
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler Click;

        /// <summary>A finger down and up on the view, as the device's tap gives it.</summary>
        public void Tap()
        {
            bool handled = false;
            if (Touch != null)
            {
                handled = true;
                foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                {
                    var args = new TouchEventArgs(true, new MotionEvent(action));
                    Touch(this, args);
                    handled &= args.Handled;
                }
            }
            if (!handled)
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : Views.View
    {
        public ImageView(Context context) : base(context) { }
    }
}
