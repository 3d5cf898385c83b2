using Android.Graphics.Drawables;
using SimpleMusicPlayer.Droid.Renderers;
using SimpleMusicPlayer.Controls;
using ImageButton = SimpleMusicPlayer.Controls.ImageButton;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ImageButton), typeof(ImageButtonRenderer))]

namespace SimpleMusicPlayer.Droid.Renderers
{
    public class ImageButtonRenderer : ButtonRenderer
    {
        ImageButton button;

        /// <summary>
        /// async void means exceptions thrown while loading the image are not returned to the
        /// caller.
        /// </summary>
        protected override async void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Control is not null-checked before subscribing, so a missing native control
                // throws here. A renderer handed a new element may be subscribed already.
                Control.Touch -= Control_Touch;
                Control.Touch += Control_Touch;
            }

            else if (e.OldElement != null)
            {
                Control.Touch -= Control_Touch;

                button = null;
            }

            // On detach there is no new element to show.
            if (Control != null && e.NewElement != null)
            {
                button = (ImageButton)e.NewElement;

                if (button.Source != null)
                {
                    var nativeImage = await new FileImageSourceHandler().LoadImageAsync(button.Source, Context);
                    Control.SetBackground(new BitmapDrawable(nativeImage));
                }

                Element.Opacity = 1;
            }
        }

        private void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case Android.Views.MotionEventActions.Down:
                    // Fade.
                    Element.Opacity = 0.7;

                    // Shrink
                    Element.ScaleTo(0.90, 250);
                    break;
                case Android.Views.MotionEventActions.Up:
                    // Unfade.
                    Element.Opacity = 1;

                    // Grow.
                    Element.ScaleTo(1, 250);
                    // Click and command fire on Up only; Cancel restores the button without them.
                    button.SendClicked();
                    button.SendCommand();
                    break;
                case Android.Views.MotionEventActions.Cancel:
                    Element.Opacity = 1;
                    Element.ScaleTo(1, 250);
                    break;
            }
        }
    }
}
